/*
 * Drives one fighter. The component holds tuning values and flags shared with the state classes,
 * owns the current FighterState, and forwards Unity's Update and FixedUpdate to it. Input arrives
 * through Move, QueueJump and QueueAttack, which store values and timestamps. States read these
 * through CanJump and CanAttack and clear the flags when they act on them. Attacks collect targets
 * in front of the fighter and call hit or throw methods on the other fighter's machine.
 */
using System.Collections.Generic;
using UnityEngine;

public class FighterStateMachine : MonoBehaviour
{
    [Header("Movement")]
    public float BaseMovementSpeed = 6;

    [Header("Jump")]
    public float JumpBufferTime = 0.2f;
    public float JumpPower = 15;
    public float HorizontalJumpPower = 5;
    public float LandRecoveryTime = 0.1f;

    [Header("Gravity and Air Control")]
    public float JumpGravity = 1.5f;
    public float FallGravity = 4f;

    [Header("Attacks")]
    public float AttackYPlaneThreshold = 0.7f;
    public float AttackCircleRadius = 1;
    public float AttackBufferTime = 0.2f;
    public LayerMask AttackLayer;
    public float GrabAttackTime = 0.25f;
    public float PreHeadbuttChargeTime = 0.1f;
    public float PostHeadbuttTime = 0.2f;
    public Vector2 HeadbuttForce = new Vector2(7, 3);
    public Vector2 ThrowForce = new Vector2(25, 12);
    public Vector2 HeavyPunchForce = new Vector2(10, 12);
    public AttackData[] GroundAttackData;

    [Header("Grab")]
    public float GrabDistance = 0.6f;
    public float GrabJumpDuration = 0.4f;
    public float MaxGrabTime = 5;
    public float GrabHorizontalRepulsionForce = 3.5f;

    [Header("Damage")]
    public float GroundStunTime = 0.5f;
    public float AirborneStunTime = 0.3f;
    public float GetUpTime = 2;

    [Header("Sprites")]
    public SpriteRenderer MyRenderer;
    public Sprite IdleSprite, WalkSprite, PreAttackSprite, GrabSprite, PreHeadbuttSprite,
                   HeadbuttSprite, PreJumpSprite, JumpSprite, FallSprite, ThrownSprite,
                   LandedSprite, LayingDownSprite, HurtSprite;

    [HideInInspector] public Vector2 MoveInput;
    [HideInInspector] public float CurrentYPlane;

    public enum EDirectionFacing
    {
        /// <summary>
        /// The values act as signs: cast to int they give -1 or 1, which multiplies offsets, ray
        /// directions and forces so they point the way the fighter faces.
        /// </summary>
        Left = -1, Right = 1
    }

    [HideInInspector] public EDirectionFacing DirectionFacing;

    [HideInInspector] public bool IsGrounded = true;
    [HideInInspector] public bool JumpQueued;
    /// <summary>
    /// The timestamp and horizontal input are captured at the press, so a buffered jump uses the
    /// direction held when it was pressed, not when it starts.
    /// </summary>
    [HideInInspector] public float JumpQueueTimestamp;
    [HideInInspector] public float HorizontalInputJumpQueue;

    [HideInInspector] public bool AttackQueued;
    [HideInInspector] public float AttackQueueTimestamp;

    /// <summary>
    /// S_Idle and S_Walk check this before anything else and switch to S_GroundStunned.
    /// </summary>
    [HideInInspector] public bool StunnedFlag;

    [HideInInspector] public int GrabAttackCounter;

    public delegate void DirectionChanged(EDirectionFacing direction);
    public DirectionChanged OnDirectionChanged;

    [System.Serializable]
    public struct AttackData
    {
        public float AttackDuration;
        public Sprite AttackSprite;
    }

    FighterState currentState;
    Rigidbody2D rb;
    public FighterState CurrentState => currentState;
    public Rigidbody2D Rigidbody => rb;

    void Start()
    {
        rb = GetComponent<Rigidbody2D>();
        currentState = new S_Idle(this);
        currentState.EnterState();

        ChangeDirection(EDirectionFacing.Right);
    }

    void Update()
    {
        currentState.UpdateState();
    }

    void FixedUpdate()
    {
        currentState.FixedUpdateState();
    }

    public void QueueJump()
    {
        JumpQueued = true;
        JumpQueueTimestamp = Time.time;
        HorizontalInputJumpQueue = MoveInput.x;
    }

    public void QueueAttack()
    {
        AttackQueued = true;
        AttackQueueTimestamp = Time.time;
    }

    public void TakeLightHit()
    {
        StunnedFlag = true;
    }

    public void TakeHeavyHit()
    {
        StunnedFlag = true;
    }

    /// <summary>
    /// Zeroing velocity before the impulse keeps earlier motion from adding to the launch, and
    /// clearing JumpQueued stops a buffered jump from firing after the throw.
    /// </summary>
    public void GetThrown(Vector2 power)
    {
        JumpQueued = false;
        Rigidbody.gravityScale = JumpGravity;
        Rigidbody.linearVelocity = Vector2.zero;
        Rigidbody.AddForce(power, ForceMode2D.Impulse);
        TransitionToState(new S_Thrown(this));
    }

    public void LightAttack(FighterStateMachine enemy)
    {
        enemy.TakeLightHit();
    }

    public void LightAttack()
    {
        Debug.Log("Light Attack");

        Collider2D[] list = GetAttackList();
        foreach (Collider2D c in list)
        {
            c.TryGetComponent(out HealthModule hm);  
            if (c.TryGetComponent(out FighterStateMachine enemy))
                enemy.TakeLightHit();
        }
    }

    public void HeavyAttack()
    {
        Debug.Log("Heavy Attack");

        Collider2D[] list = GetAttackList();
        foreach (Collider2D c in list)
        {
            c.TryGetComponent(out HealthModule hm);
            if (c.TryGetComponent(out FighterStateMachine enemy))
            {
                // TakeHeavyHit runs first, so StunnedFlag is already set when GetThrown moves the
                // target into S_Thrown. The x force takes the attacker's facing: facing Left with
                // HeavyPunchForce (10, 12) gives (-10, 12).
                enemy.TakeHeavyHit();
                enemy.GetThrown(new Vector2((int)DirectionFacing * HeavyPunchForce.x, HeavyPunchForce.y));
            }
        }
    }

    public bool CanAttack()
    {
        // This does not clear AttackQueued. Example: queued at t = 5.00 with AttackBufferTime 0.2,
        // it returns true up to t = 5.20 and false after.
        if (!AttackQueued) return false;
        if (Time.time - AttackQueueTimestamp > AttackBufferTime) return false;

        return true;
    }

    public bool TryGrab(out FighterStateMachine enemy)
    {
        // On a hit, enemy is assigned even when the method returns false because the target is
        // airborne.
        RaycastHit2D hit = Physics2D.Raycast(transform.position, new Vector2((int)DirectionFacing, 0), GrabDistance, AttackLayer);
        if (hit)
        {
            enemy = hit.collider.gameObject.GetComponent<FighterStateMachine>();
            if (!enemy.CanBeGrabbed()) return false;
            return true;
        }

        enemy = null;
        return false;
    }

    Collider2D[] GetAttackList()
    {
        // The centre sits a fixed 2 units ahead. With radius 1 the circle covers 1 to 3 units in
        // front.
        Collider2D[] list = Physics2D.OverlapCircleAll(transform.position + new Vector3((int)DirectionFacing * 2, 0), AttackCircleRadius, AttackLayer);
        List<Collider2D> inPlaneList = new List<Collider2D>();

        foreach (Collider2D c in list)
        {
            // The distance between two (0, y) points is the absolute vertical gap. With threshold
            // 0.7, an attacker at y = 1.0 hits a target at y = 1.5 (gap 0.5) but not one at y =
            // 1.8 (gap 0.8).
            if (Vector2.Distance(new Vector2(0, transform.position.y), new Vector2(0, c.transform.position.y)) < AttackYPlaneThreshold)
               inPlaneList.Add(c);
        }

        return inPlaneList.ToArray();
    }

    public bool CanBeGrabbed()
    {
        return IsGrounded;
    }

    public bool CanJump()
    {
        if (!JumpQueued) return false;
        if (Time.time - JumpQueueTimestamp > JumpBufferTime) return false;

        return true;
    }

    public void Move(Vector2 moveInput)
    {
        MoveInput = moveInput;
    }

    /// <summary>
    /// The stored y is the ground line: S_Jump lands when it falls back to it and S_Land snaps to
    /// it. Grounded states refresh it as walking changes y.
    /// </summary>
    public void SetMovementYPlane()
    {
        CurrentYPlane = transform.position.y;
    }

    /// <summary>
    /// Listeners fire on every call, even when the direction is unchanged.
    /// </summary>
    public void ChangeDirection(EDirectionFacing direction)
    {
        DirectionFacing = direction;
        OnDirectionChanged?.Invoke(direction);
    }

    /// <summary>
    /// currentState is reassigned only after EnterState returns, so the new state's EnterState
    /// still sees the old state through CurrentState.
    /// </summary>
    public void TransitionToState(FighterState nextState)
    {
        currentState.ExitState();
        nextState.EnterState();
        currentState = nextState;
    }

    public void CancelGrabTimer()
    {
        if (currentState is S_Grabbed)
            (currentState as S_Grabbed).CancelGrabTimer();
    }
}
