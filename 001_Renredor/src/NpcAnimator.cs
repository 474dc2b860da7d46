using LiteNetLib;
using Networkshared.Packets.ClientServer;
using UnityEngine;

/// <summary>
/// Controls the animations of NPCs (Enemies) in the game.
/// </summary>
public class NpcAnimator : MonoBehaviour
{
    #region Fields and Properties

    /// <summary>
    /// The Animator component of the enemy.
    /// </summary>
    private Animator _animator;

    /// <summary>
    /// Reference to the enemy ID controller.
    /// </summary>
    private NpcId _npcId;

    /// <summary>
    /// Reference to the enemy health controller.
    /// </summary>
    private NpcHealth _npcHealth;

    /// <summary>
    /// These fields copy the Animator's parameters every frame so they show in the inspector; this
    /// class never reads them back.
    /// </summary>
    [Header("Animator Parameters")]
    [SerializeField]
    private bool boolIsIdle;

    [SerializeField]
    private bool boolIsWalking;

    [SerializeField]
    private bool triggerDeath;

    [SerializeField]
    private string layerWalking;

    private AnimationType previousAnimationType;
    /// <summary>
    /// True after an Idle was sent; SetWalking then skips further Idle calls until a Walking is
    /// sent.
    /// </summary>
    public bool _isIdleSent;

    #endregion Fields and Properties

    #region Unity Methods

    /// <summary>
    /// Awake is called when the script instance is being loaded.
    /// </summary>
    private void Awake()
    {
        _npcId = GetComponent<NpcId>();
        _npcHealth = GetComponent<NpcHealth>();
    }

    /// <summary>
    /// Start is called on the frame when a script is enabled before any
    /// of the Update methods are called the first time.
    /// </summary>
    private void Start()
    {
        // Inactive children are searched too, so an Animator on a disabled child is still found.
        _animator = GetComponentInChildren<Animator>(true);
        if (_animator == null)
        {
            _animator = GetComponentInChildren<Animator>(true);
            if (_animator == null)
            {
                Debug.LogWarning("No se encontró un Animator en Start en el objeto " + gameObject.name);
            }
        }
    }

    /// <summary>
    /// Update is called every frame, if the MonoBehaviour is enabled.
    /// </summary>
    [ContextMenu("LogAnimatorVariables")]
    private void Update()
    {
        // Without an Animator (Start has warned) there is nothing to copy.
        if (_animator == null) return;
        // Verificar y actualizar variables del Animator
        boolIsIdle = _animator.GetBool("IsIdle");
        boolIsWalking = _animator.GetBool("IsWalking");
        triggerDeath = _animator.GetBool("Death");
    }

    #endregion Unity Methods

    #region Animation Methods

    /// <summary>
    /// Sets the animation of the enemy based on the provided animation type.
    /// </summary>
    /// <param name="animationType">The type of animation to set.</param>
    public void SetAnimation(AnimationType animationType)
    {
        // Looks the Animator up again if none was found yet or it was destroyed; without one the
        // call does nothing.
        if (_animator == null)
        {
            _animator = GetComponentInChildren<Animator>(true);
            if (_animator == null)
            {
                Debug.LogWarning("No se encontró un Animator en Start en el objeto " + gameObject.name);
                return;
            }
        }

        switch (animationType)
        {
            // Idle only clears IsWalking; IsIdle is changed only by SetIdle.
            case AnimationType.Idle:
                _animator.SetBool("IsWalking", false);
                break;

            case AnimationType.Walking:
                _animator.SetBool("IsWalking", true);
                break;

            case AnimationType.Death:
                Debug.LogWarning("case AnimationType.Death");
                _animator.SetTrigger("Death");
                break;

            default:
                Debug.LogWarning("Unknown animation type: " + animationType.ToString());
                break;
        }
    }

    /// <summary>
    /// Sets the death animation of the enemy.
    /// </summary>
    public void SetAnimationDead()
    {
        // Layer -1 plays the first state named Death.
        _animator.Play("Death", -1, 1.0f); // Reproduce el estado "Death" y normaliza el tiempo a 1 (última parte de la animación).
    }

    /// <summary>
    /// Enables the animator component of the enemy.
    /// </summary>
    public void EnableAnimator()
    {
        _animator.enabled = true;
    }

    /// <summary>
    /// Disables the animator component of the enemy.
    /// </summary>
    public void DisableAnimator()
    {
        _animator.enabled = false;
        Debug.LogWarning("DisableAnimator...");
    }

    /// <summary>
    /// Sets the idle animation of the enemy.
    /// </summary>
    /// <param name="isIdle">True if the enemy is idle, false otherwise.</param>
    public void SetIdle(bool isIdle)
    {
        _animator.SetBool("IsIdle", isIdle);
        // Play jumps to Idle at once instead of waiting for a transition.
        _animator.Play("Idle");
    }

    /// <summary>
    /// Plays the death animation of the enemy.
    /// </summary>
    public void PlayDeathAnimation()
    {
        // Sets the trigger locally and tells the server.
        _animator.SetTrigger("Death");

        AnimationType animationType = AnimationType.Death;
        SendAnimationTypeToServer(animationType);
    }

    /// <summary>
    /// Resets the death animation of the enemy.
    /// </summary>
    public void ResetDeathAnimation()
    {
        _animator.ResetTrigger("Death");
    }

    /// <summary>
    /// Sets the walking animation of the enemy.
    /// </summary>
    /// <param name="isWalking">True if the enemy is walking, false otherwise.</param>
    public void SetWalking(bool isWalking)
    {
        AnimationType animationType = isWalking ? AnimationType.Walking : AnimationType.Idle;

        // A repeated Idle is dropped entirely: nothing is sent to the server and the Animator is
        // not touched.
        if (animationType == AnimationType.Idle && _isIdleSent)
        {
            // Ya se envió un mensaje IDLE, no enviar más
            return;
        }

        SendAnimationTypeToServer(animationType);

        // Actualizar el tipo de animación actual y el IDLE enviado
        previousAnimationType = animationType;
        _isIdleSent = animationType == AnimationType.Idle;

        SetAnimation(animationType);
    }

    /// <summary>
    /// Sets the death animation of the enemy.
    /// </summary>
    public void SetDeath()
    {
        _animator.SetTrigger("Death");

        AnimationType animationType = AnimationType.Death;
        SendAnimationTypeToServer(animationType);
    }

    /// <summary>
    /// Stops all the animations of the enemy.
    /// </summary>
    public void StopAllAnimations()
    {
        _animator.speed = 0;
    }

    /// <summary>
    /// Resumes all the animations of the enemy.
    /// </summary>
    public void ResumeAllAnimations()
    {
        _animator.speed = 1;
    }

    #endregion Animation Methods

    #region Network Methods

    /// <summary>
    /// Sends the animation type to the server.
    /// </summary>
    /// <param name="animationType">The type of animation to send.</param>
    private void SendAnimationTypeToServer(AnimationType animationType)
    {
        Net_AnimationRequest request = new Net_AnimationRequest
        {
            Id = _npcId.GetNpcId(),
            EntityType = EntityType.Npc,
            AnimationType = animationType.ToString()
        };
        // NetworkClient.Instance must exist here. ReliableOrdered delivers animation changes in
        // the order they were sent.
        NetworkClient.Instance.SendServer(request, DeliveryMethod.ReliableOrdered);
    }

    #endregion Network Methods

    /// <summary>
    /// Called when an enemy is revived to restore its state.
    /// </summary>
    public void RestoreCharacter()
    {
        // The trigger is cleared before the Animator is re-enabled, so a pending Death does not
        // fire again.
        ResetDeathAnimation();
        EnableAnimator();
        SetIdle(true);
    }
}
