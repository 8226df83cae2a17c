/*
 * Drives a fighter's ground movement, jumps and light-attack chain on a Rigidbody2D that moves
 * across a flat 2D "floor" with no gravity. Move only stores input, and Update applies it each
 * frame while the fighter is Idle or Blocking. Jumps and landings run as coroutines that
 * temporarily switch gravity on. currentYPlane is the floor height the fighter snaps back to when
 * landing. Most state changes go through UpdateState, which raises OnAttackStateUpdated.
 */
using System.Collections;
using UnityEngine;

public class FighterModule : MonoBehaviour
{
    /// <summary>
    /// Vertical velocity is scaled to 60% of horizontal; input (1, 1) at base speed 6 gives a
    /// velocity of (6, 3.6).
    /// </summary>
    private const float VERTICAL_MOVEMENT_SCALING_FACTOR = 0.6f;
    /// <summary>
    /// Receives the previous state and then the new one; UpdateState raises it before the field
    /// changes.
    /// </summary>
    public delegate void AttackStateUpdated(EAttackState oldState, EAttackState newState);
        
    public enum EAttackState
    {
        Idle,
        Jumping,
        Landing,
        Thrown,
        LightAttacking,
        Blocking,
        LightStunned,
        Grabbed,
        FirstGrab,
        FlippingGrab,
        OppositeGrab,
        HeavyStunned
    }

    /// <summary>
    /// The values are -1 and 1, so a Mathf.Sign result casts straight to a facing and a facing
    /// multiplies straight into an x offset.
    /// </summary>
    public enum EDirectionFacing
    {
        Left = -1,
        Right = 1
    }

    [Header("Light Attack")] 
    [SerializeField] private float _lightAttackTime = 0.3f;
    /// <summary>
    /// After each punch, a LightAttack call within this window continues the chain. It must not
    /// exceed _lightAttackTime, because the rest of each step waits _lightAttackTime minus this
    /// value.
    /// </summary>
    [SerializeField] private float _lightAttackBufferWindow = 0.1f;
    [SerializeField][Tooltip("The period of time after a light attack that the player can follow it up and keep their chain going. This does not correspond to the combo meter")] private float _lightAttackComboWindow = 0.25f;
    
    [Header("Grab Attack")] 
    [SerializeField] private float _grabDistance = 1f;
    
    [SerializeField] private float _maxGrabTime = 6;

    [Header("Attacks - General")] 
    [SerializeField] private float _maxYPlaneThreshold = 0.7f;
    [SerializeField] private float _circleRadius = 3f;
    [SerializeField] private LayerMask _attackLayer;
    
    [Header("Movement Speed")]
    [SerializeField] private float _baseMovementSpeed = 6;
    [SerializeField] private float _blockMovementSpeed = 3;

    [Header("Jump")] 
    [SerializeField][Tooltip("The window of time right before jumping")] private float _jumpChargeUpTime = 0.1f;
    [SerializeField][Tooltip("The window of time the player cannot move after landing")] private float _landChargeUpTime = 0.3f;
    /// <summary>
    /// A jump press counts as queued if the landing wait ends less than this many seconds after the
    /// press.
    /// </summary>
    [SerializeField] private float _jumpQueueTime = .5f;
    [SerializeField] private float _jumpForce = 8;
    [SerializeField] private float _horizontalJumpForce = 6;
    /// <summary>
    /// Gravity scale while rising. Update switches to _fallingGravity once vertical velocity turns
    /// negative, and ReGround sets it back to 0 for floor movement.
    /// </summary>
    [SerializeField] private float _jumpGravity = 1.5f;
    [SerializeField] private float _fallingGravity = 4;

    public AttackStateUpdated OnAttackStateUpdated;

    private Rigidbody2D rb;
    private HealthModule healthModule;

    private Vector2 currentMovementInput;
    private EAttackState attackState;
    private EDirectionFacing directionFacing;

    private float timeSinceLightAttack;
    /// <summary>
    /// The floor height. It changes only while walking with vertical velocity, so a jump lands back
    /// on the line it left from.
    /// </summary>
    private float currentYPlane;
    
    /// <summary>
    /// The sign (+1 or -1) of the x input at the last horizontal jump press, which IHandleLanding
    /// uses to replay that jump.
    /// </summary>
    private float inputDuringHorizontalQueue;
    private float verticalJumpQueuedTimestamp;
    private float horizontalJumpQueuedTimestamp;

    /// <summary>
    /// Set by LightAttack. ILightAttack clears it before each buffer window, so only presses made
    /// during the window extend the chain.
    /// </summary>
    private bool lightAttackQueued;
    /// <summary>
    /// True from takeoff until 0.3 s later. This stops CanReground from firing while the fighter is
    /// still at or below the floor height just after leaving it.
    /// </summary>
    private bool regroundFlag;
    private bool airborne;

    private float grabbedTimer = 0;

    private int currentHitCombo = 0;

    private Coroutine activeAttackCoroutine;
    /// <summary>
    /// Non-null while a chain is running, so repeated LightAttack calls only set the queue flag
    /// instead of starting a second chain.
    /// </summary>
    private Coroutine activeLightAttackCoroutine;

    public EAttackState CurrentAttackState => attackState;
    
    public float CurrentYPlane => currentYPlane;

    public EDirectionFacing DirectionFacing => directionFacing;

    /// <summary>
    /// Only an Idle fighter counts as moving, and only when its speed exceeds 0.1.
    /// </summary>
    public bool IsMoving => attackState == EAttackState.Idle ? rb.linearVelocity.magnitude > 0.1f : false;

    public float GrabbedTimer => grabbedTimer;

    private void Start()
    {
        rb = GetComponent<Rigidbody2D>();
        healthModule = GetComponent<HealthModule>();
        currentYPlane = transform.position.y;
    }

    private void Update()
    {
        // GroundMovement returns early in every state except Idle and Blocking, so a jump impulse
        // is not overwritten while Jumping.
        GroundMovement();

        // CanReground rejects the Landing state, and IHandleLanding sets Landing first, so each
        // touchdown starts the landing coroutine once.
        if (CanReground())
        {
            StartCoroutine(IHandleLanding());
        }

        if (airborne && rb.linearVelocityY < 0)
        {
            rb.gravityScale = _fallingGravity;
        }
    }

    private void GroundMovement()
    {
        // In every other state, velocity is left to the physics and the coroutines.
        if (attackState != EAttackState.Idle && attackState != EAttackState.Blocking)
        {
            return;
        }

        var vel = currentMovementInput * (attackState == EAttackState.Idle ? _baseMovementSpeed : _blockMovementSpeed);
        vel.y *= VERTICAL_MOVEMENT_SCALING_FACTOR;
        
        rb.linearVelocity = vel;

        // Horizontal-only walking leaves the floor height unchanged.
        if (Mathf.Abs(vel.y) > 0.01f)
        {
            currentYPlane = transform.position.y;
        }
        
        // Zero x input keeps the last facing.
        if (currentMovementInput.x != 0)
        {
            directionFacing = (EDirectionFacing)Mathf.Sign(currentMovementInput.x);
        }
    }

    #region Actions

    public void Move(float x, float y)
    {
        currentMovementInput = new Vector2(x, y);
    }

    public void Jump()
    {
        // A press with |x| > 0.1 becomes a horizontal jump. The timestamp is recorded even when
        // CanJump rejects the jump, so a press made mid-air can be replayed on landing.
        if (Mathf.Abs(currentMovementInput.x) > 0.1f)
        {
            horizontalJumpQueuedTimestamp = Time.time;
            inputDuringHorizontalQueue = Mathf.Sign(currentMovementInput.x);
            HorizontalJump(_horizontalJumpForce * Mathf.Sign(currentMovementInput.x));
        }
        else
        {
            verticalJumpQueuedTimestamp = Time.time;
            VerticalJump();
        }
    }

    /// <summary>
    /// forcedJump skips CanJump; IHandleLanding uses it while the state is still Landing.
    /// </summary>
    public void VerticalJump(bool forcedJump = false)
    {
        if (!CanJump() && !forcedJump)
        {
            return;
        }

        StartCoroutine(IHandleJump(new Vector2(0, _jumpForce)));
    }

    public void HorizontalJump(float xPower, bool forcedJump = false)
    {
        if (!CanJump() && !forcedJump)
        {
            return;
        }

        StartCoroutine(IHandleJump(new Vector2(xPower, _jumpForce)));
    }

    private IEnumerator IHandleJump(Vector2 jumpPower)
    {
        // Setting Jumping first stops GroundMovement from driving velocity during the charge-up.
        UpdateState(EAttackState.Jumping);
        CancelMovement();
        yield return new WaitForSeconds(_jumpChargeUpTime);
        EnterJumpState();
        // Velocity is zeroed so the impulse alone sets the launch velocity.
        rb.linearVelocity = Vector2.zero;
        rb.AddForce(jumpPower, ForceMode2D.Impulse);
        yield return new WaitForSeconds(0.3f);

        // Clears regroundFlag, letting CanReground detect the fall back to the floor height.
        SetRegroundFlag();
    }

    /// <summary>
    /// Waits _landChargeUpTime, then checks for a queued horizontal jump before a vertical one.
    /// With queue time 0.5, a press at t = 10.0 and the wait ending at 10.4 gives 0.4 &lt; 0.5, so
    /// the jump is replayed.
    /// </summary>
    private IEnumerator IHandleLanding()
    {
        UpdateState(EAttackState.Landing);
        CancelMovement();

        ReGround();

        yield return new WaitForSeconds(_landChargeUpTime);

        if (Time.time - horizontalJumpQueuedTimestamp < _jumpQueueTime)
        {
            // Facing is set here because GroundMovement does not run between the press and this
            // point.
            directionFacing = (EDirectionFacing)Mathf.Sign(inputDuringHorizontalQueue);
            
            HorizontalJump(_horizontalJumpForce * inputDuringHorizontalQueue, true);
        }
        else if (Time.time - verticalJumpQueuedTimestamp < _jumpQueueTime)
        {
            VerticalJump(true);
        }
        else
        {
            UpdateState(EAttackState.Idle);
        }
    }
    
    /// <summary>
    /// Blocking can only start from Idle.
    /// </summary>
    public void Block()
    {
        if (attackState != EAttackState.Idle)
        {
            return;
        }

        UpdateState(EAttackState.Blocking);
    }

    public void Unblock()
    {
        if (attackState != EAttackState.Blocking)
        {
            return;
        }

        UpdateState(EAttackState.Idle);
        Debug.Log("Stopped blocking");
    }

    public void LightAttack()
    {
        // Presses are ignored while airborne or in any state other than Idle or LightAttacking.
        if (airborne || (attackState != EAttackState.Idle && attackState != EAttackState.LightAttacking))
        {
            return;
        }

        lightAttackQueued = true;
        
        if (activeLightAttackCoroutine == null)
        {
            activeLightAttackCoroutine = StartCoroutine(ILightAttack());
        }
    }

    /// <summary>
    /// Compares only the y coordinates of attacker and target. With the threshold at 0.7, an
    /// attacker at y 1.0 and a target at y 1.8 are 0.8 apart, so the target is skipped.
    /// </summary>
    private void LandLightAttack(Collider2D[] hits)
    {
        foreach (var hit in hits)
        {
            var distance = Vector2.Distance(new Vector2(0, transform.position.y), new Vector2(0, hit.transform.position.y));
            if (distance >= _maxYPlaneThreshold)
            {
                // No hit this hitbox was in another plane
                continue;
            }
            
            hit.TryGetComponent(out HealthModule healthComponent);
        }     
    }
    
    #endregion

    #region Coroutines

    /// <summary>
    /// Each step probes a circle 2 units ahead in the facing direction. attackCount advances only
    /// when the circle touches something, so a miss repeats the same step. Counts above 5 run none
    /// of the branches. With 0.3 s attacks and a 0.1 s window, a press within 0.1 s of a punch
    /// continues the chain; otherwise the chain ends 0.3 s after that punch.
    /// </summary>
    private IEnumerator ILightAttack()
    {
        UpdateState(EAttackState.LightAttacking);
        lightAttackQueued = false;
        int attackCount = 1;
		CancelMovement();
        
        do
        {
            var hits = Physics2D.OverlapCircleAll(transform.position + new Vector3((int)directionFacing * 2f, 0), _circleRadius, _attackLayer);

            if (attackCount == 1)
            {
                Debug.Log("Punch 1");
                LandLightAttack(hits);
            }

            else if (attackCount == 2)
            {
                Debug.Log("Punch 2");
                LandLightAttack(hits);
            } else if (attackCount == 3)
            {
                Debug.Log("Right Punch");
                LandLightAttack(hits);
            }
            else if (attackCount == 4)
            {
                Debug.Log("Mid Kick");
                LandLightAttack(hits);
            } else if (attackCount == 5)
            {
                Debug.Log("High Kick");
                LandLightAttack(hits);
            }
            
            if (hits.Length > 0)
            {
                attackCount++;
            }

            lightAttackQueued = false;
            yield return new WaitForSeconds(_lightAttackBufferWindow);

            // No press arrived during the window, so the rest of this step is waited out and the
            // loop ends.
            if (!lightAttackQueued)
            {
                // Ran out of input queue time. wait until light attack is completed, then exit
                yield return new WaitForSeconds(_lightAttackTime - _lightAttackBufferWindow);
                break;
            }
            
            yield return new WaitForSeconds(_lightAttackTime - _lightAttackBufferWindow);

        } while (lightAttackQueued);

        UpdateState(EAttackState.Idle);
        

        // The handle is cleared last, so the next LightAttack starts a new chain.
        activeLightAttackCoroutine = null;
    }
    #endregion

    #region Helpers

    private bool CanMoveOnGround()
    {
        return attackState == EAttackState.Idle || attackState == EAttackState.Blocking;
    }

    private bool CanJump()
    {
        return attackState == EAttackState.Idle || attackState == EAttackState.Blocking;
    }

    private void UpdateState(EAttackState newState)
    {
        // Handlers see the old state in CurrentAttackState, because the field is assigned only
        // after the event.
        OnAttackStateUpdated?.Invoke(attackState, newState);
        attackState = newState;
    }

    private void SetRegroundFlag()
    {
        // Clears regroundFlag.
        regroundFlag = false;
    }
    
    private void EnterJumpState()
    {
        // Sets the field directly, so no OnAttackStateUpdated is raised here.
        attackState = EAttackState.Jumping;
        rb.gravityScale = _jumpGravity;

        regroundFlag = true;
        airborne = true;
    }

    private void ReGround()
    {
        airborne = false;
        // Zero gravity keeps the fighter from sliding off the floor height while it walks.
        rb.gravityScale = 0;
        rb.linearVelocityY = 0;
        // Snaps to the floor height so any overshoot below it is removed.
        transform.position = new Vector2(transform.position.x, currentYPlane);
    }

    private void CancelMovement()
    {
        rb.linearVelocity = Vector2.zero;
    }

    private bool CanReground()
    {
        // All four conditions must hold: in the air, at or below the floor height, past the 0.3 s
        // takeoff guard, and not already landing.
        return airborne &&
               transform.position.y <= currentYPlane &&
               !regroundFlag &&
               attackState != EAttackState.Landing;
    }

    #endregion
}
