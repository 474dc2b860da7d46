/*
 * Moves player characters on the client and keeps them in step with the server. For the local
 * player, Update reads input and streams rounded positions and rotations, and FixedUpdate applies
 * that input as Rigidbody velocity and steps over low obstacles. Server corrections overwrite the
 * local position directly. Other players are made kinematic and glide towards positions handed in
 * through SetNetworkPosition. Physics setup waits until the player's id is known, since
 * IsLocalPlayer depends on it. Speed is a base moveSpeed changed by SetSpeed, IncreaseSpeed and
 * DecreaseSpeed, then scaled by a multiplier clamped to 0..1.
 */
using Renredor.Client;
using Renredor.Client.Data;
using Renredor.Client.PacketHandlers;
using LiteNetLib;
using Networkshared.Packets.ClientServer;
using Networkshared.Packets.ServerClient;
using NetworkShared.Packets.ServerClient;
using StructureForNetCore.Services.PlayerManagement;
using UnityEngine;

public class PlayerMovement : MonoBehaviour
{
    [SerializeField] private float moveSpeed = 2.0f;
    [SerializeField] private float turnSpeed = 20.0f;

    private Vector3 lastSentPosition;
    private Quaternion lastSentRotation;
    /// <summary>
    /// Used as the minimum distance of 0.05 units before a position is sent, as the rounding grid
    /// for sent positions, and as the minimum rotation of 0.05 degrees.
    /// </summary>
    private float updateInterval = 0.05f;

    /// <summary>
    /// At most one position packet is sent every 0.1 s, and remote players use the same interval to
    /// pace their glide.
    /// </summary>
    private const float positionSendInterval = 0.1f;
    private float lastPositionSentTime;

    private bool hasMoveInput;
    /// <summary>
    /// Number of extra copies of the last position still to be sent after the player stops.
    /// </summary>
    private int finalPositionRepeatsLeft;
    private float nextFinalPositionRepeatTime;
    private float nextReconnectMessageTime;

    // Smooths positions received from the server so remote players move smoothly.
    private const float networkSnapDistance = 3f;
    private Vector3 networkTargetPosition;
    private bool hasNetworkTarget;
    /// <summary>
    /// Units per second, chosen so the remote player reaches its target in one send interval.
    /// </summary>
    private float networkMoveSpeed;

    private Rigidbody _rigidbody;
    private Vector3 inputDirection;

    private bool physicsConfigured;
    /// <summary>
    /// Layers the step probes may hit; ~0 means all layers until ConfigurePhysicsOnce removes the
    /// player's own layer and the Character layer.
    /// </summary>
    private int stepMask = ~0;
    private float speedMultiplier = 1f;
    private const float maxStepHeight = 0.3f;
    private const float stepProbeDistance = 0.45f;
    private const float stepLanding = 0.05f;
    private Collider[] bodyColliders;

    // The model's bind pose keeps roughly one unit between the root pivot and the soles;
    // used as a fallback sole estimate when no body collider is available.
    private const float modelBelowRoot = 1f;

    private PlayerId _playerId;
    private CharacterHealth _playerHealth;
    private PlayerAnimator _playerAnimator;

    private void Start()
    {
        _rigidbody = GetComponent<Rigidbody>();
        lastSentPosition = transform.position;
        lastSentRotation = transform.rotation;
        _playerAnimator = GetComponent<PlayerAnimator>();
        _playerId = GetComponent<PlayerId>();
        _playerHealth = GetComponent<CharacterHealth>();
        // The event is static, so the handler is removed again in OnDestroy to stop it calling
        // into a destroyed object.
        OnPositionCorrectionHandler.OnPositionCorrection += ApplyServerCorrection;
    }

    private void Update()
    {
        if (IsLocalPlayer())
            HandleInput();
        else
            MoveTowardsNetworkPosition();

        // Example: walking at 2 units/s crosses the 0.05 threshold after 0.025 s, but packets
        // still go out at most every 0.1 s. Once the player stops, the else branch resends the
        // rounded position after about 0.3 s and again 1 s later.
        if (IsLocalPlayer() && Vector3.Distance(transform.position, lastSentPosition) >= updateInterval)
        {
            if (hasMoveInput)
                _playerAnimator.SetWalking(true);

            if (Time.time - lastPositionSentTime >= positionSendInterval)
            {
                lastSentPosition = RoundVector(transform.position, updateInterval);
                SendMovementToServer(lastSentPosition);

                // Repeat the final position a couple of times so the server does not
                // keep simulating this player (and rubber-band it) after they stop.
                finalPositionRepeatsLeft = 2;
                nextFinalPositionRepeatTime = Time.time + 0.3f;
            }
        }
        else if (IsLocalPlayer() && finalPositionRepeatsLeft > 0 && Time.time >= nextFinalPositionRepeatTime)
        {
            lastSentPosition = RoundVector(transform.position, updateInterval);
            SendMovementToServer(lastSentPosition);
            finalPositionRepeatsLeft--;
            nextFinalPositionRepeatTime = Time.time + 1f;
        }

        // Quaternion.Angle is in degrees, so any turn of 0.05 degrees or more is sent at once,
        // reliably and in order.
        if (IsLocalPlayer() && Quaternion.Angle(transform.rotation, lastSentRotation) >= updateInterval)
        {
            lastSentRotation = transform.rotation;
            SendRotationToServer(lastSentRotation.eulerAngles);
        }
    }

    private void OnDestroy()
    {
        OnPositionCorrectionHandler.OnPositionCorrection -= ApplyServerCorrection;
    }

    private void RefreshMovement(Net_OnMovement message)
    {
        var playerId = message.PlayerId;
        if (playerId == _playerId.GetPlayerId()) return;
    }

    // Desde el event, primero libero la posicion del player
    public void UpdateMovement(Vector3 newPosition)
    {
        transform.position = newPosition;
    }

    private bool IsLocalPlayer()
    {
        // Checked every frame, so the object acts as the local player from the moment its id
        // matches the client's LocalPlayerId.
        return _playerId.GetPlayerId() == NetworkClient.Instance.LocalPlayerId;
    }

    private void HandleInput()
    {
        inputDirection = Vector3.zero;

        // GetAxis returns smoothed values between -1 and 1, so movement is detected as soon as a
        // key starts ramping in.
        float horizontal = Input.GetAxis("Horizontal");
        float vertical = Input.GetAxis("Vertical");

        bool playerIsMoving = (horizontal != 0 || vertical != 0);
        // A dead player is never flagged as moving, so Update does not switch on the walking
        // animation.
        hasMoveInput = playerIsMoving && !_playerHealth.Death;

        if (_playerHealth.Death)
            return;

        // While the server is silent, input is dropped and the reconnect message is shown at most
        // once per second.
        if (NetworkClient.Instance.IsServerSilent)
        {
            hasMoveInput = false;
            _playerAnimator.SetWalking(false);
            if (playerIsMoving && Time.time >= nextReconnectMessageTime)
            {
                DebugManager.Instance.ShowMessage("Connection to the server lost. Reconnecting...");
                nextReconnectMessageTime = Time.time + 1f;
            }
            return;
        }

        if (playerIsMoving)
        {
            // Normalized so diagonal movement is not faster: (1, 0, 1) becomes about (0.71, 0,
            // 0.71).
            Vector3 direction = new Vector3(horizontal, 0, vertical).normalized;
            inputDirection = direction;

            _playerAnimator._isIdleSent = !playerIsMoving;
        }
        else 
        {
            _playerAnimator.SetWalking(playerIsMoving);
        }
    }

    private void FixedUpdate()
    {
        // Runs before the early return, because the player's id can arrive after the first physics
        // step.
        ConfigurePhysicsOnce();

        // Remote players are kinematic and moved through the transform in Update, so only the
        // local player gets velocity here.
        if (_rigidbody == null || _rigidbody.isKinematic || !physicsConfigured || !IsLocalPlayer())
            return;

        if (inputDirection != Vector3.zero)
        {
            _rigidbody.MoveRotation(Quaternion.LookRotation(inputDirection, Vector3.up));
            StepUpIfNeeded(inputDirection);
        }

        Vector3 velocity = _rigidbody.velocity;
        float movedSpeed = moveSpeed * speedMultiplier;
        // Keeps the current vertical velocity so gravity still acts. For example, moveSpeed 2 with
        // a multiplier of 0.5 gives 1 unit per second horizontally.
        _rigidbody.velocity = new Vector3(inputDirection.x * movedSpeed, velocity.y, inputDirection.z * movedSpeed);
    }

    // The spawn fixes (Id, Character role) may arrive after the first Update,
    // so physics is configured once the player is known and stays configured.
    private void ConfigurePhysicsOnce()
    {
        if (physicsConfigured || _rigidbody == null || _playerId == null || string.IsNullOrEmpty(_playerId.GetPlayerId()))
            return;

        if (IsLocalPlayer())
        {
            _rigidbody.interpolation = RigidbodyInterpolation.Interpolate;
            _rigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
            // Trigger colliders are left out, so sole height and front reach are measured only on
            // the solid parts of the body.
            bodyColliders = System.Array.FindAll(GetComponentsInChildren<Collider>(), bodyCollider => !bodyCollider.isTrigger);
        }
        else
        {
            _rigidbody.isKinematic = true;
        }

        int characterLayer = LayerMask.NameToLayer("Character");
        // Clears the player's own layer bit, so layer 8 removes 1 << 8. NameToLayer returns -1
        // when there is no Character layer, so that bit is only cleared when the layer exists.
        stepMask = ~(1 << gameObject.layer);
        if (characterLayer >= 0)
            stepMask &= ~(1 << characterLayer);

        physicsConfigured = true;
    }

    // Steps up to obstacles shorter than maxStepHeight (concrete pipes, curbs).
    private void StepUpIfNeeded(Vector3 direction)
    {
        Vector3 rootPosition = _rigidbody.position;
        Vector3 feet = new Vector3(rootPosition.x, SoleHeight(rootPosition.y), rootPosition.z);

        // The low ray starts just above the soles and looks 0.45 units ahead for something to step
        // onto.
        Vector3 lowOrigin = feet + Vector3.up * stepLanding;
        if (!Physics.Raycast(lowOrigin, direction, out RaycastHit lowHit, stepProbeDistance, stepMask, QueryTriggerInteraction.Ignore))
            return;

        // Only react when the obstacle is about to block the front of the body.
        if (lowHit.distance > FrontReach(feet, direction) + moveSpeed * speedMultiplier * Time.fixedDeltaTime + 0.02f)
            return;

        // Before this point, the hit must lie within the body's front reach plus one physics step
        // of travel (2 × 1 × 0.02 = 0.04 units at default values) plus 0.02. ahead reaches 0.05
        // past the hit point, so the top probe starts above the obstacle.
        float ahead = lowHit.distance + stepLanding;

        // If the top of the body still hits something, the obstacle is too tall to step on.
        Vector3 highOrigin = feet + Vector3.up * (maxStepHeight + 0.05f);
        if (Physics.Raycast(highOrigin, direction, ahead, stepMask, QueryTriggerInteraction.Ignore))
            return;

        // Probe the top of the obstacle from above to find the new standing height.
        Vector3 topOrigin = highOrigin + direction * ahead;
        // Casts down 0.35 units from above the obstacle, and a hit gives the height of its top.
        if (!Physics.Raycast(topOrigin, Vector3.down, out RaycastHit topHit, maxStepHeight + 0.05f, stepMask, QueryTriggerInteraction.Ignore))
            return;

        // Example: with the sole at y 0 and the obstacle top at 0.2, stepHeight 0.2 is within
        // 0.01..0.3. The body rises by 0.21, and any downward velocity is dropped so it does not
        // sink back.
        float stepHeight = topHit.point.y - feet.y;
        if (stepHeight > 0.01f && stepHeight <= maxStepHeight)
        {
            _rigidbody.position = rootPosition + Vector3.up * (stepHeight + 0.01f);
            Vector3 velocity = _rigidbody.velocity;
            if (velocity.y < 0f)
                _rigidbody.velocity = new Vector3(velocity.x, 0f, velocity.z);
        }
    }

    // How far the collider's front face extends along the move direction.
    private float FrontReach(Vector3 feet, Vector3 direction)
    {
        // Returns 0 when no colliders were collected, which leaves the reach test depending only
        // on the step travel.
        float reach = 0f;

        if (bodyColliders == null)
            return reach;

        foreach (Collider bodyCollider in bodyColliders)
        {
            if (bodyCollider == null || !bodyCollider.enabled)
                continue;

            Bounds bounds = bodyCollider.bounds;
            // Colliders that start above step height cannot touch a low obstacle, so they are
            // skipped.
            if (bounds.min.y > feet.y + maxStepHeight)
                continue;

            // The box centre's distance along the direction plus its half-size projected on that
            // direction; the direction is horizontal, so the y extent is not needed. For example,
            // with the centre 0.1 ahead and an x extent of 0.3 while moving along +x, the reach is
            // 0.4.
            float extent = Vector3.Dot(bounds.center - feet, direction)
                         + Mathf.Abs(direction.x) * bounds.extents.x
                         + Mathf.Abs(direction.z) * bounds.extents.z;
            reach = Mathf.Max(reach, extent);
        }

        return reach;
    }

    // Lowest point of the body colliders, where the soles would be. The root pivot sits
    // between the feet and the abdomen, so the sole height cannot be derived from the
    // root position alone.
    private float SoleHeight(float rootHeight)
    {
        float lowest = float.MaxValue;

        if (bodyColliders != null)
        {
            foreach (Collider bodyCollider in bodyColliders)
            {
                if (bodyCollider != null && bodyCollider.enabled)
                    lowest = Mathf.Min(lowest, bodyCollider.bounds.min.y);
            }
        }

        // Without usable colliders, such as on remote players, the soles are estimated one unit
        // below the root.
        if (lowest != float.MaxValue)
            return lowest;

        return rootHeight - modelBelowRoot;
    }

    private void SendMovementToServer(Vector3 position)
    {
        var message = new Net_MovementRequest
        {
            Id = _playerId.GetPlayerId(),
            EntityType = EntityType.Character,
            Position = new NetworkShared.Packets.ServerClient.Position(position.x, position.y, position.z)
        };

        // Sequenced delivery drops packets that arrive late and out of order, so an old position
        // never replaces a newer one. The send time feeds the 0.1 s throttle in Update.
        NetworkClient.Instance.SendServer(message, DeliveryMethod.Sequenced);
        lastPositionSentTime = Time.time;
    }

    public void SetNetworkPosition(Vector3 newPosition)
    {
        float distance = Vector3.Distance(transform.position, newPosition);

        // Jumps of more than 3 units are snapped. Shorter gaps are covered in one send interval,
        // so 0.4 units at 4 units per second takes 0.1 s.
        if (distance > networkSnapDistance)
        {
            transform.position = newPosition;
            hasNetworkTarget = false;
        }
        else
        {
            networkTargetPosition = newPosition;
            networkMoveSpeed = distance / positionSendInterval;
            hasNetworkTarget = true;
        }
    }

    private void MoveTowardsNetworkPosition()
    {
        if (!hasNetworkTarget)
            return;

        transform.position = Vector3.MoveTowards(
            transform.position, networkTargetPosition, networkMoveSpeed * Time.deltaTime);

        // MoveTowards lands exactly on the target, so this equality test ends the glide.
        if (transform.position == networkTargetPosition)
            hasNetworkTarget = false;
    }

    // The movement packets use DeliveryMethod.Sequenced, so a lost position is never
    // retransmitted and the client position can drift from the server's. The server
    // confirms or overrides the authoritative position right after applying any client
    // position, so this converges within one update interval.
    private void ApplyServerCorrection(Net_OnPositionCorrection message)
    {
        if (!IsLocalPlayer())
            return;

        var correctedPosition = new Vector3(message.Position.X, message.Position.Y, message.Position.Z);
        Debug.LogWarning($"El servidor ha corregido la posición del jugador: {correctedPosition}.");

        // Rigidbody and transform are both set and velocity is cleared, so the next physics step
        // starts from the corrected point with no carried momentum.
        _rigidbody.position = correctedPosition;
        _rigidbody.velocity = Vector3.zero;
        transform.position = correctedPosition;

        // Treating the correction as already sent stops Update from echoing it back, and it also
        // cancels the pending final-position repeats.
        lastSentPosition = correctedPosition;
        finalPositionRepeatsLeft = 0;
    }

    private void SendRotationToServer(Vector3 rotation)
    {
        var message = new Net_RotationRequest
        {
            Id = _playerId.GetPlayerId(),
            EntityType = EntityType.Character,
            Rotation = new Renredor.Client.Data.Rotation { X = rotation.x, Y = rotation.y, Z = rotation.z }
        };

        NetworkClient.Instance.SendServer(message, DeliveryMethod.ReliableOrdered);
    }

    private Vector3 RoundVector(Vector3 vector, float interval)
    {
        // Snaps each axis to the 0.05 grid: 1.234 / 0.05 = 24.68, which rounds to 25 and gives
        // 1.25.
        float x = Mathf.Round(vector.x / interval) * interval;
        float y = Mathf.Round(vector.y / interval) * interval;
        float z = Mathf.Round(vector.z / interval) * interval;
        return new Vector3(x, y, z);
    }

    // EVENT
    public void UpdatePanelPlayerSpeed(float moveSpeed)
    {
        PlayerId playerId = GetComponent<PlayerId>();
        if (playerId == null)
        {
            Debug.Log("No se alcanzo a asignar el Id al player");
            return;
        }
        //Check ID
        if (playerId.GetPlayerId() != NetworkClient.Instance.LocalPlayerId) return;
        // Only the local player's speed is shown on the panel.
        UIManager.Instance.UpdatePlayerSpeed(moveSpeed);
    }

    public void SetSpeed(float moveSpeed, float turnSpeed)
    {
        this.moveSpeed = moveSpeed;
        this.turnSpeed = turnSpeed;
        UpdatePanelPlayerSpeed(moveSpeed);
    }

    public void IncreaseSpeed(float moveSpeed)
    {
        Debug.LogError($"this.moveSpeed: {this.moveSpeed}, moveSpeed: {moveSpeed}.");
        // Changes add to the base speed, and the panel shows that base value rather than the speed
        // scaled by speedMultiplier.
        this.moveSpeed += moveSpeed;
        UpdatePanelPlayerSpeed(this.moveSpeed);
    }

    public void DecreaseSpeed(float moveSpeed)
    {
        this.moveSpeed -= moveSpeed;
        UpdatePanelPlayerSpeed(this.moveSpeed);
    }

    // Server-driven speed modifier.
    public void SetSpeedMultiplier(float multiplier)
    {
        // Clamped to 0..1, so the multiplier can only slow the player: 1.5 becomes 1 and -0.2
        // becomes 0.
        speedMultiplier = Mathf.Clamp01(multiplier);
    }
}
