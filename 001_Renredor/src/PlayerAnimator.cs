/*
 * Drives this character's Animator from local calls and reports animation changes to the server as
 * reliably ordered requests. SetWalking filters what goes out: Idle is sent once until another
 * type is sent, a changed type is sent at once, and Walking is resent at least every
 * walkingResendInterval seconds. A death event from CharacterHealth clears locomotion, fires
 * Death, reports it and disables the Animator after three seconds of animator time.
 * RestoreCharacter undoes that sequence.
 */
using System.Collections;
using System.Collections.Generic;
using LiteNetLib;
using Networkshared;
using Networkshared.Packets.ClientServer;
using UnityEngine;

public class PlayerAnimator : MonoBehaviour
{
    [SerializeField] private string layerWalking;
    private Animator _animator;
    private PlayerId _playerId;

    private CharacterHealth _playerHealth;

    [Header("Animator Parameters")]
    [SerializeField] private bool boolIsIdle;
    [SerializeField] private bool boolIsWalking;
    [SerializeField] private bool triggerDeath;

    private AnimationType previousAnimationType;
    public bool _isIdleSent;

    // Control de spam de animaciones al servidor
    private AnimationType lastAnimationTypeSent;
    private bool animationTypeSent;
    private float lastAnimationSentTime;
    private const float walkingResendInterval = 1.0f; // re-enviar Walking al menos cada 1s
    private Coroutine _deathRoutine;

    void Awake()
    {
        _animator = GetComponent<Animator>();
        _playerId = GetComponent<PlayerId>();
        _playerHealth = GetComponent<CharacterHealth>();
    }

    [ContextMenu("LogAnimatorVariables")]
    void Update()
    {
        if (_animator == null)
        {
            Debug.LogWarning("El Animator no está asignado en el objeto " + gameObject.name);
            return;
        }

        boolIsIdle = _animator.GetBool("IsIdle");
        boolIsWalking = _animator.GetBool("IsWalking");
        triggerDeath = _animator.GetBool("Death");
    }

    /// <summary>
    /// Changes only the local Animator and sends nothing. Idle just clears IsWalking and leaves
    /// IsIdle as it was.
    /// </summary>
    public void SetAnimation(AnimationType animationType)
    {
        if (_animator == null)
        {
            Debug.LogWarning("El Animator no está asignado en el objeto " + gameObject.name);
            return;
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
                _animator.SetTrigger("Death");
                break;
            default:
                Debug.LogWarning("Unknown animation type: " + animationType);
                break;

        }
    }


    public void SetAnimationDead()
    {
        // Layer -1 with normalized time 1 jumps to the end of the Death state.
        _animator.Play("Death", -1, 1); // Comienza la animación de "Death" y la mantiene en su último tiempo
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

    public void SetIdle(bool isIdle)
    {
        _animator.SetBool("IsIdle", isIdle);
        // Besides setting IsIdle, this forces the Idle state at once and cuts any transition in
        // progress.
        _animator.Play("Idle");
    }

    public void PlayDeathAnimation()
    {
        
        _animator.SetTrigger("Death");
        AnimationType animationType = AnimationType.Death;
        SendAnimationTypeToServer(animationType);
    }

    public void ResetDeathAnimation()
    {
        
        _animator.ResetTrigger("Death");
    }

    public void SetWalking(bool isWalking)
    {
        AnimationType animationType = isWalking ? AnimationType.Walking : AnimationType.Idle;

        // Evitar spam de Idle: si ya se envió Idle y seguimos en Idle, no reenviar
        if (!isWalking && _isIdleSent)
        {
            return;
        }

        bool changed = !animationTypeSent || animationType != lastAnimationTypeSent;

        // The timer counts from the last send of any type. With Walking sent at t=2.0, a call at
        // 2.6 is dropped and a call at 3.1 resends it.
        bool resendWalking = animationType == AnimationType.Walking && (Time.time - lastAnimationSentTime) >= walkingResendInterval;

        if (changed || resendWalking)
        {
            SendAnimationTypeToServer(animationType);
        }

        previousAnimationType = animationType;
        _isIdleSent = animationType == AnimationType.Idle;

        SetAnimation(animationType);
    }
    public void SetDeath()
    {
        _animator.SetTrigger("Death");
        AnimationType animationType = AnimationType.Death;
        SendAnimationTypeToServer(animationType);
    }

    public void StopAllAnimations()
    {
        _animator.speed = 0;
    }

    public void ResumeAllAnimations()
    {
        _animator.speed = 1;
    }

    private void SendAnimationTypeToServer(AnimationType animationType)
    {
        // Needs a PlayerId on the same object. The animation travels as the name of its enum
        // value.
        Net_AnimationRequest net_AnimationRequest = new Net_AnimationRequest
        {
            Id = _playerId.GetPlayerId(),
            EntityType = EntityType.Character,
            AnimationType = animationType.ToString()
        };

        NetworkClient.Instance.SendServer(net_AnimationRequest, DeliveryMethod.ReliableOrdered);

        // Actualizar control de spam. Any other animation sent, Death too, lets the next Idle go.
        _isIdleSent = animationType == AnimationType.Idle;
        lastAnimationTypeSent = animationType;
        animationTypeSent = true;
        lastAnimationSentTime = Time.time;
    }

    /// <summary>
    /// Runs on CharacterHealth's death event. Both locomotion bools are cleared before Death is
    /// triggered and sent.
    /// </summary>
    private void PlayerDeathResponse()
    {
        SetIdle(false);
        _animator.SetBool("IsWalking", false);
        PlayDeathAnimation();
        // The routine is kept so RestoreCharacter can stop it before it disables the Animator.
        _deathRoutine = StartCoroutine(ResetDeathAnimationx());
    }

    private IEnumerator ResetDeathAnimationx()
    {
        float deathAnimationTime = 0.0f;
        while (deathAnimationTime < 3.0f)
        {
            yield return null;
            // Counts animator time, not wall time. While StopAllAnimations holds speed at 0 the
            // countdown pauses, and it continues after ResumeAllAnimations.
            deathAnimationTime += Time.deltaTime * _animator.speed;
        }
        DisableAnimator();
    }
    
    private void OnEnable()
    {
        // Needs CharacterHealth on this object; Awake fetches it before OnEnable runs.
        _playerHealth.EventPlayerDeath += PlayerDeathResponse;
    }

    private void OnDisable()
    {
        _playerHealth.EventPlayerDeath -= PlayerDeathResponse;
    }

    public void RestoreCharacter()
    {
        // Stops the pending disable and clears a pending Death trigger before the animator runs
        // again, so neither fires on restore.
        if (_deathRoutine != null) StopCoroutine(_deathRoutine);
        ResetDeathAnimation();
        EnableAnimator();
        // Leaves the character enabled, in the Idle state, with IsIdle true.
        SetIdle(true);
    }
}
