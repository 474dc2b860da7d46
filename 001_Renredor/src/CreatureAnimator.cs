/*
 * Drives a creature's Animator from gameplay calls and reports its animation state to the server.
 * Walking and Idle changes go through SetWalking, which sends a Net_AnimationRequest tagged with
 * the creature's id before changing the Animator's IsWalking flag. Death comes either from a
 * direct call or from CreatureHealth's death event; it fires the Death trigger, reports it, and
 * disables the Animator three seconds later. RestoreCharacter reverses that sequence. The Animator
 * is looked up among the children at Start, and SetAnimation retries the lookup if it is still
 * missing.
 */
using System.Collections;
using Renredor.Client;
using LiteNetLib;
using Networkshared.Packets.ClientServer;
using Networkshared.Packets.ServerClient;
using UnityEngine;


public class CreatureAnimator : MonoBehaviour
{
    [SerializeField]
    private string layerWalking;

    private Animator _animator;
    private CreatureId _creatureId;
    private CreatureHealth _creatureHealth;

    [Header("Animator Parameters")]
    [SerializeField]
    private bool boolIsIdle;
    [SerializeField]
    private bool boolIsWalking;
    [SerializeField]
    private bool triggerDeath;

    private AnimationType previousAnimationType;
  

    public bool _isIdleSent;
    /// <summary>
    /// Handle of the pending disable coroutine, kept so RestoreCharacter can stop it before it
    /// runs.
    /// </summary>
    private Coroutine _deathRoutine;

    private void Awake()
    {
        // Fetched in Awake because OnEnable, which runs right after Awake, subscribes to this
        // component's death event.
        _creatureId = GetComponent<CreatureId>();
        _creatureHealth = GetComponent<CreatureHealth>();
    }

    private void Start()
    {
        _animator = GetComponentInChildren<Animator>(true);
        if (_animator == null)
        {
            _animator = GetComponentInChildren<Animator>(true);
            if (_animator == null)
            {
                Debug.LogWarning("No se encontró un Animator en Start en el objeto: " + gameObject.name);
            }
        }
    }

    [ContextMenu("LogAnimatorVariables")]
    private void Update()
    {
        // Without an Animator (Start has warned) there is nothing to copy.
        if (_animator == null) return;
        // Copies the Animator parameters into the serialized fields every frame so they can be
        // watched in the Inspector.
        boolIsIdle = _animator.GetBool("IsIdle");
        boolIsWalking = _animator.GetBool("IsWalking");
        triggerDeath = _animator.GetBool("Death");
    }

    /// <summary>
    /// Maps an AnimationType to Animator parameters without notifying the server. Idle and Walking
    /// only toggle IsWalking, and Death fires the Death trigger. If no Animator was found at Start,
    /// it retries the child lookup and gives up with a warning.
    /// </summary>
    public void SetAnimation(AnimationType animationType)
    {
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
            case AnimationType.Idle:
                _animator.SetBool("IsWalking", false);
                break;
            case AnimationType.Walking:
                _animator.SetBool("IsWalking", true);
                break;
            case AnimationType.Death:
                Debug.LogWarning("case AnimationType.Death");
                _animator.SetTrigger("Death"); // Activa el estado de muerte
                break;
            default:
                Debug.LogWarning("Unknown animation type: " + animationType);
                break;
        }
    }

        public void SetAnimationDead()
    {
        // Layer -1 plays the first state named Death, and normalized time 1 jumps to its end,
        // showing the final pose without playing the animation.
        _animator.Play("Death", -1, 1);
    }

    public void EnableAnimator()
    {
        _animator.enabled = true;
    }

    public void DisableAnimator()
    {
        _animator.enabled = false;
        Debug.LogWarning("DisableAnimator...");
    }

    /// <summary>
    /// Sets IsIdle and jumps straight into the Idle state instead of waiting for a transition.
    /// </summary>
    public void SetIdle(bool isIdle)
    {
        _animator.SetBool("IsIdle", isIdle);
        _animator.Play("Idle");
    }

    public void PlayDeathAnimation()
    {
        _animator.SetTrigger("Death");
        var animationType = AnimationType.Death;
         SendAnimationTypeToServer(animationType);
    }

    public void ResetDeathAnimation()
    {
        _animator.ResetTrigger("Death");
    }

    public void SetWalking(bool isWalking)
    {
        var curType = isWalking ? AnimationType.Walking : AnimationType.Idle;
        // Example: three SetWalking(false) calls in a row send Idle once, because the first sets
        // _isIdleSent and the next two return here. SetWalking(true) sends Walking on every call
        // and clears the flag.
        if (curType == AnimationType.Idle && _isIdleSent)
        {
            return;
        }
        SendAnimationTypeToServer(curType);
        previousAnimationType = curType;
        _isIdleSent = curType == AnimationType.Idle ? true : false;
        SetAnimation(curType);
    }

    public void SetDeath()
    {
        _animator.SetTrigger("Death");
        var animationType = AnimationType.Death;
        SendAnimationTypeToServer(animationType);
    }

    public void StopAllAnimations()
    {
        // Speed 0 freezes every state in place, and ResumeAllAnimations restores the normal speed
        // of 1.
        _animator.speed = 0;
    }

    public void ResumeAllAnimations()
    {
        _animator.speed = 1;
    }
    private void SendAnimationTypeToServer(AnimationType animationType)
    {
        // The animation type travels as its enum name, such as "Walking", on a reliable ordered
        // channel so state changes arrive in sequence.
        var message = new Net_AnimationRequest
        {
            Id = _creatureId.GetCreatureId(),
            EntityType = EntityType.Creature,
            AnimationType = animationType.ToString()
        };
        
        NetworkClient.Instance.SendServer(message, DeliveryMethod.ReliableOrdered);
    }

    /// <summary>
    /// Clears IsIdle and IsWalking before firing Death and reporting it, then schedules the
    /// Animator to be disabled after three seconds, when it stops animating.
    /// </summary>
    private void CreatureDeathResponse(DamageSource source)
    {
        SetIdle(false);
        _animator.SetBool("IsWalking", false);
        PlayDeathAnimation();
        _deathRoutine = StartCoroutine(ResetDeathAnimationx());
    }
    private IEnumerator ResetDeathAnimationx()
    {
        yield return new WaitForSeconds(3f);
        DisableAnimator();
    }


    /// <summary>
    /// Subscribed only while enabled and removed in OnDisable, so a disabled creature ignores death
    /// events and leaves no handler behind.
    /// </summary>
    void OnEnable()
    {
        _creatureHealth.EventCreatureDeath += CreatureDeathResponse;
    }

    void OnDisable()
    {
        _creatureHealth.EventCreatureDeath -= CreatureDeathResponse;
    }
    
    /// <summary>
    /// Undoes the death sequence: stops the pending disable, clears any pending trigger,
    /// re-enables the animator and returns to Idle.
    /// </summary>
    public void RestoreCharacter()
    {
        if (_deathRoutine != null) StopCoroutine(_deathRoutine);
        ResetDeathAnimation();
        EnableAnimator();
        SetIdle(true);
    }
}
