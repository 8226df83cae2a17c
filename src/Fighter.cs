/*
 * Drives one brawler, player or enemy, through a state machine that Awake builds from state
 * objects and predicate transitions. Its public methods do the actual work: ground and air
 * movement, buffered jumps and attacks, grabs, hits, knockback, stun and landing. They also set
 * the flags the transition predicates poll. Hits on another Fighter call that fighter's
 * TakeLightDamage, TakeHeavyDamage and TakeForce, which set flags that steer its own state
 * machine. Vertical position doubles as a ground lane: currentYPlane stores the lane's y, and
 * airborne motion ends when the fighter falls back to it.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Fighter : MonoBehaviour
{
    #region Constants
    /// <summary>
    /// Values are -1 and 1, so casting to int gives a sign multiplier for forces, the grab raycast
    /// and the grab offset.
    /// </summary>
    public enum EDirectionFacing
    {
        Left = -1,
        Right = 1
    }
    /// <summary>
    /// Scales the y component of walking velocity, e.g. MoveInput (0,1) at speed 7 gives 7 * 0.6 =
    /// 4.2 units per second of vertical movement.
    /// </summary>
    public const float VERTICAL_MOVEMENT_SCALING_FACTOR = 0.6f;
    /// <summary>
    /// These are animator state names passed as strings to Animator.Play, not precomputed integer
    /// hashes.
    /// </summary>
    public const string IDLE_HASH = "Idle";
    public const string WALK_HASH = "Walk";
    public const string JUMP_HASH = "Jump";
    public const string LAND_HASH = "Land";
    public const string L_PUNCH_HASH = "LeftPunch";
    public const string R_PUNCH_HASH = "RightPunch";
    public const string MID_KICK = "MidKick";
    public const string HIGH_KICK = "HighKick";
    public const string GRAB_HASH = "Grab";
    public const string THROWN_HASH = "Thrown";
    public const string HURT_HASH = "TakeDamage";
    public const string AIRKICK_HASH = "Airkick";
    public const string HEADBUTT_HASH = "Headbutt";
    public const string THROW_HASH = "Throw";
    public const string LAND_STUNNED_HASH = "LandStunned";
    public const string GRABBED_HASH = "Grabbed";
    public const string KNEE_HASH = "Knee";
    public const string UPPERCUT_HASH = "Uppercut";
    #endregion

    #region Design Data

    [Header("Movement")]
    [SerializeField]
    private float _baseMovementSpeed = 7.0f;

    [Header("Jump")]
    [SerializeField]
    private float _jumpBufferTime = 0.35f;
    [SerializeField]
    private float _landRecoveryTime = 0.1f;
    /// <summary>
    /// HandleAirMovement picks this gravity scale while rising and _fallGravity while falling.
    /// </summary>
    [SerializeField]
    private float _jumpGravity = 4.0f;
    [SerializeField]
    private float _fallGravity = 10.0f;
    /// <summary>
    /// The x component is multiplied by the horizontal input captured at QueueJump; the y component
    /// is the upward impulse.
    /// </summary>
    [SerializeField]
    private Vector2 _jumpPower;

    [Header("Attacks")]
    [SerializeField]
    private bool _canGrab = true;
    /// <summary>
    /// Seconds with no new hit after which Update clears the hit counter and the combo damage.
    /// </summary>
    [SerializeField]
    private float _comboTime = 2.0f;
    /// <summary>
    /// Seconds a queued attack stays usable in CanAttack.
    /// </summary>
    [SerializeField]
    private float _attackBufferTime = 0.1f;
    /// <summary>
    /// Largest vertical gap between a target and this fighter's currentYPlane at which HandleKick
    /// still connects.
    /// </summary>
    [SerializeField]
    private float _kickAttackYPlaneThreshold = 1f;
    /// <summary>
    /// Largest vertical gap between this fighter and the raycast target for the walk-to-grab
    /// transition to fire.
    /// </summary>
    [SerializeField]
    private float _grabYPlaneThreshold = 0.5f;
    /// <summary>
    /// Seconds UpdateGroundStun keeps the fighter stunned; another hit restarts the count.
    /// </summary>
    [SerializeField]
    private float _groundStunnedTime = 0.3f;
    [SerializeField]
    private float _airStunnedTime = 0.2f;
    [SerializeField]
    private int _kneeDamage = 3;
    [SerializeField]
    private int _uppercutDamage = 4;
    [SerializeField]
    private int _uppercutDamageHeavy = 5;
    [SerializeField]
    private int _headbuttDamage = 4;
    [SerializeField]
    private int _kickDamage = 5;
    /// <summary>
    /// Ground combo sequence: GroundAttack plays the entries in order, LightAttack reads the entry
    /// just started, and HeavyAttack always uses the last entry's damage.
    /// </summary>
    [SerializeField]
    private GroundHitData[] _groundHitData;
    /// <summary>
    /// GetAttackList takes every collider from this detector and only airborne fighters from the
    /// air detector.
    /// </summary>
    [SerializeField]
    private HitDetector _hitDetector;
    [SerializeField]
    private HitDetector _airHitDetector;
    /// <summary>
    /// Seconds a land-stunned fighter stays down before getting up or dying.
    /// </summary>
    [SerializeField]
    private float _getUpTime = 1f;
    /// <summary>
    /// Applied with x negated relative to facing, so a thrown enemy flies behind the thrower.
    /// </summary>
    [SerializeField]
    private Vector2 _throwForce = new Vector2(25f, 12f);
    [SerializeField]
    private Vector2 _headbuttForce = new Vector2(15f, 12f);
    /// <summary>
    /// Also used, with x scaled by facing, as the self impulse in GrabKick, so thrower and victim
    /// rise together.
    /// </summary>
    [SerializeField]
    private Vector2 _uppercutForce = new Vector2(0.50f, 12f);

    [Header("Grab")]
    [SerializeField]
    private float _grabDistance = 0.6f;
    [SerializeField]
    private float _grabJumpDuration = 0.4f;
    [SerializeField]
    private float _maxGrabTime = 5f;
    /// <summary>
    /// Layer mask for the grab raycast only.
    /// </summary>
    [SerializeField]
    private LayerMask _attackLayer;

    [Header("Enemy Specific")]
    [SerializeField]
    private bool _canFallOffMountain;
    /// <summary>
    /// Any x beyond plus or minus this distance counts as off the mountain, provided
    /// _canFallOffMountain is set.
    /// </summary>
    [SerializeField]
    private float _fallOffDistance = 9.0f;

    [Header("Lazy, last minute stuff. Sorry I couldn't make this cleaner :p")]
    [SerializeField]
    private bool _isPlayer;

    [Header("References")]
    [SerializeField]
    private Transform _spriteHolder;
    [SerializeField]
    private SpriteRenderer _renderer;
    [SerializeField]
    private Animator _animator;
    [SerializeField]
    private Material _damageFlashMaterial;

    [Header("Sounds")]
    [SerializeField]
    private AudioClip[] _throwPunchSounds;
    [SerializeField]
    private AudioClip[] _takePunchSounds;
    [SerializeField]
    private AudioClip[] _footstepSounds;
    [SerializeField]
    private AudioClip[] _heavyDamageSounds;
    [SerializeField]
    private AudioClip _throwEnemySound;
    [SerializeField]
    private AudioClip _kneeSound;
    [SerializeField]
    private AudioClip _jumpSound;
    [SerializeField]
    private AudioClip _landSound;
    [SerializeField]
    private AudioClip _grabSound;
    [SerializeField]
    private AudioClip _landStunnedSound;
    [SerializeField]
    private AudioClip _screamSound;
    /// <summary>
    /// Pitch is randomised before each one-shot, so successive sounds vary slightly.
    /// </summary>
    [SerializeField]
    private AudioSource _source;

    #endregion

    #region Runtime Components
    /// <summary>
    /// Built in InitializeStateMachine and ticked from Update and FixedUpdate.
    /// </summary>
    private StateMachineSystem.StateMachine stateMachine;
    private Rigidbody2D rb;
    #endregion

    #region Runtime Data
    /// <summary>
    /// Snapshot of MoveInput.x at the moment the jump was queued, so the jump's direction is fixed
    /// at press time.
    /// </summary>
    private float horizontalInputFromJumpQueue;
    /// <summary>
    /// Latches after the first off-mountain frame so the scream plays once.
    /// </summary>
    private bool isFallingOff;
    private int totalDamageThisCombo;
    private bool jumpQueued;
    private float comboTimer;
    /// <summary>
    /// Set when a hit lands while not already stunned; idle, walk and groundAttack move to
    /// groundStunned on it, and GroundStun clears it.
    /// </summary>
    private bool attackFlag;
    private bool attackQueued;
    /// <summary>
    /// True while a ground combo animation runs; EndAttackTrigger clears it when no follow-up is
    /// buffered, letting groundAttack exit.
    /// </summary>
    private bool attacking;
    private bool stunned;
    /// <summary>
    /// Set by TakeForce (knockback, grab release, uppercut launch) and cleared by LandStunned; a
    /// plain jump never sets it.
    /// </summary>
    private bool airborneFlag;
    /// <summary>
    /// y of the lane the fighter walks on; Land and LandStunned snap back to it, and CanLand
    /// compares against it.
    /// </summary>
    private float currentYPlane;
    private float jumpQueueTimestamp;
    /// <summary>
    /// Must be set before the headbutt and throw states may leave.
    /// </summary>
    private bool animationExitFlag;
    /// <summary>
    /// Set by Land; every exit from the land state waits until CancelLandExitFlag clears it.
    /// </summary>
    private bool landExitFlag;
    private bool uppercutFlag;
    private int hitCounter;
    private float attackQueueTimestamp;
    private bool headbuttTrigger;
    private bool throwTrigger;
    private EDirectionFacing directionFacing;
    /// <summary>
    /// Written as a side effect of TryGetGrabbedEnemy inside the walk-to-grab predicate, and nulled
    /// by HeadbuttTrigger and ThrowTrigger.
    /// </summary>
    private Fighter currentGrabbedEnemy;
    private Material originalMaterial;
    private HealthModule health;
    /// <summary>
    /// Read by other fighters: CanBeGrabbed by TryGetGrabbedEnemy, CanBeDamaged by the attack
    /// loops, IsGrounded by the attacks and GetAttackList. EnterGrab sets IsGrabbed on the victim.
    /// </summary>
    [HideInInspector]
    public bool CanBeGrabbed;
    [HideInInspector]
    public bool CanBeDamaged;
    [HideInInspector]
    public bool IsGrounded;
    [HideInInspector]
    public bool IsGrabbed;
    [HideInInspector]
    public bool IsGrabbing;
    /// <summary>
    /// Assigned from outside; it chooses between walk and idle, sets facing, and decides which grab
    /// action Grab performs.
    /// </summary>
    public Vector2 MoveInput;
    public delegate void DirectionChanged(EDirectionFacing direction);
    public DirectionChanged OnDirectionChanged;
    public delegate void HitCounterChanged(int hits);
    public HitCounterChanged OnHitCounterChanged;
    public delegate void HitCounterReset();
    public HitCounterReset OnHitCounterReset;
    #endregion

    #region Getters
    public Rigidbody2D Rigidbody { get { return rb; } }
    public Animator MyAnimator { get { return _animator; } }
    public float CurrentYPlane { get { return currentYPlane; } }
    public EDirectionFacing DirectionFacing { get { return directionFacing; } }
    public Fighter CurrentGrabbedEnemy { get { return currentGrabbedEnemy; } }
    public bool IsStunned { get { return stunned; } }
    public HealthModule Health {  get { return health; } }
    public int TotalDamageThisCombo {  get { return totalDamageThisCombo; } }
    #endregion

    /// <summary>
    /// Knees landed in the current grab: EnterGrab resets it, and GrabKick turns the third request
    /// into an uppercut.
    /// </summary>
    private int kneeCombo = 0;
    private bool isKneeing = false;
    /// <summary>
    /// Index of the next _groundHitData entry. After GroundAttack it points one past the attack now
    /// playing, which is why LightAttack reads combo - 1.
    /// </summary>
    private int combo = 0;
    /// <summary>
    /// Highest hitCounter reached, pushed to GameManager.MaxCombo whenever it grows.
    /// </summary>
    private int maxHitCounter = 0;

    #region Unity Functions
    private void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
        health = GetComponent<HealthModule>();
        // Cached before any Flash runs, so the flash coroutine can restore it.
        originalMaterial = _renderer.material;
        ChangeDirection(EDirectionFacing.Right);
        InitializeStateMachine();
    }

    private void InitializeStateMachine()
    {
        // Each AddTransition call takes a source state, a target state and a predicate polled by
        // the machine.
        stateMachine = new StateMachineSystem.StateMachine();
        //Idle
        IdleState idle = new IdleState(stateMachine, this);

        //Forward
        WalkState walk = new WalkState(stateMachine, this);
        JumpState jump = new JumpState(stateMachine, this);
        LandState land = new LandState(stateMachine, this);
        GroundAttack groundAttack = new GroundAttack(stateMachine, this);
        GrabState grab = new GrabState(stateMachine, this);
        GrabbedState beingGrabbed = new GrabbedState(stateMachine, this);
        GroundStunned groundStunned = new GroundStunned(stateMachine, this);
        
        //Air
        Airborne airborne = new Airborne(stateMachine, this);
        LandStunnedState landStunned = new LandStunnedState(stateMachine, this);
        Airkick airKick = new Airkick(stateMachine, this);
        Throw throwEnemy = new Throw(stateMachine, this);
        Headbutt headbutt = new Headbutt(stateMachine, this);
        Uppercut uppercut = new Uppercut(stateMachine, this);

        // airborneFlag, attackFlag and IsGrabbed are set from outside by other fighters'
        // knockback, hits and grabs.
        stateMachine.AddTransition(idle, airborne, new StateMachineSystem.FuncPredicate(() => { return airborneFlag; }));
        stateMachine.AddTransition(idle, groundStunned, new StateMachineSystem.FuncPredicate(() => { return attackFlag; }));
        stateMachine.AddTransition(idle, beingGrabbed, new StateMachineSystem.FuncPredicate(() => { return IsGrabbed; }));
        stateMachine.AddTransition(idle, walk, new StateMachineSystem.FuncPredicate(() => { return MoveInput != Vector2.zero; }));
        stateMachine.AddTransition(idle, jump, new StateMachineSystem.FuncPredicate(() => { return CanJump(); }));
        stateMachine.AddTransition(idle, groundAttack, new StateMachineSystem.FuncPredicate(() => { return CanAttack(); }));

        //Forward
        stateMachine.AddTransition(walk, airborne, new StateMachineSystem.FuncPredicate(() => { return airborneFlag; }));
        stateMachine.AddTransition(walk, groundStunned, new StateMachineSystem.FuncPredicate(() => { return attackFlag; }));
        stateMachine.AddTransition(walk, beingGrabbed, new StateMachineSystem.FuncPredicate(() => { return IsGrabbed; }));
        // && short-circuits, so the raycast runs only with _canGrab and horizontal input, and
        // currentGrabbedEnemy is non-null before the y check. Distance between points with x = 0
        // is just the absolute y gap: 0.3 against a 0.5 threshold grabs.
        stateMachine.AddTransition(walk, grab, new StateMachineSystem.FuncPredicate(() => { return _canGrab && MoveInput.x != 0 && TryGetGrabbedEnemy(out currentGrabbedEnemy)
                && Vector2.Distance(new Vector2(0, transform.position.y), new Vector2(0, currentGrabbedEnemy.transform.position.y)) < _grabYPlaneThreshold; }));
        stateMachine.AddTransition(walk, idle, new StateMachineSystem.FuncPredicate(() => { return MoveInput == Vector2.zero; }));
        stateMachine.AddTransition(walk, jump, new StateMachineSystem.FuncPredicate(() => { return CanJump(); }));
        stateMachine.AddTransition(walk, groundAttack, new StateMachineSystem.FuncPredicate(() => { return CanAttack(); }));

        //Grab
        stateMachine.AddTransition(grab, uppercut, new StateMachineSystem.FuncPredicate(() => { return uppercutFlag; }));
        stateMachine.AddTransition(grab, throwEnemy, new StateMachineSystem.FuncPredicate(() => { return throwTrigger; }));
        stateMachine.AddTransition(grab, headbutt, new StateMachineSystem.FuncPredicate(() => { return headbuttTrigger; }));

        // GrabKick has already launched this fighter with an impulse, so it must come back down
        // through CanLand.
        stateMachine.AddTransition(uppercut, land, new StateMachineSystem.FuncPredicate(() => { return CanLand(); }));

        // Headbutt and throw exits wait for animationExitFlag, then choose jump, idle or walk from
        // the buffered jump and MoveInput.
        stateMachine.AddTransition(headbutt, jump, new StateMachineSystem.FuncPredicate(() => { return animationExitFlag && CanJump(); }));
        stateMachine.AddTransition(headbutt, idle, new StateMachineSystem.FuncPredicate(() => { return animationExitFlag && MoveInput == Vector2.zero; }));
        stateMachine.AddTransition(headbutt, walk, new StateMachineSystem.FuncPredicate(() => { return animationExitFlag && MoveInput != Vector2.zero; }));

        stateMachine.AddTransition(throwEnemy, jump, new StateMachineSystem.FuncPredicate(() => { return animationExitFlag && CanJump(); }));
        stateMachine.AddTransition(throwEnemy, idle, new StateMachineSystem.FuncPredicate(() => { return animationExitFlag && MoveInput == Vector2.zero; }));
        stateMachine.AddTransition(throwEnemy, walk, new StateMachineSystem.FuncPredicate(() => { return animationExitFlag && MoveInput != Vector2.zero; }));
        //Get Grabbed
        stateMachine.AddTransition(beingGrabbed, airborne, new StateMachineSystem.FuncPredicate(() => { return airborneFlag; }));

        //Jump
        stateMachine.AddTransition(jump, airborne, new StateMachineSystem.FuncPredicate(() => { return airborneFlag; }));
        stateMachine.AddTransition(jump, land, new StateMachineSystem.FuncPredicate(() => { return CanLand(); }));
        // The air kick needs horizontal speed above 0.1, so only a jump with sideways momentum can
        // kick.
        stateMachine.AddTransition(jump, airKick, new StateMachineSystem.FuncPredicate(() => { return Mathf.Abs(rb.linearVelocityX) > 0.1f && CanAttack(); }));

        stateMachine.AddTransition(airKick, land, new StateMachineSystem.FuncPredicate(() => { return CanLand(); }));

        //Landing
        stateMachine.AddTransition(land, airborne, new StateMachineSystem.FuncPredicate(() => { return airborneFlag; }));
        // Landing exits all wait for landExitFlag to be cleared.
        stateMachine.AddTransition(land, jump, new StateMachineSystem.FuncPredicate(() => { return CanJump() && !landExitFlag; }));
        stateMachine.AddTransition(land, idle, new StateMachineSystem.FuncPredicate(() => { return MoveInput == Vector2.zero && !landExitFlag; }));
        stateMachine.AddTransition(land, walk, new StateMachineSystem.FuncPredicate(() => { return MoveInput != Vector2.zero && !landExitFlag; }));
        stateMachine.AddTransition(land, groundAttack, new StateMachineSystem.FuncPredicate(() => { return CanAttack() && !landExitFlag; }));

        //Attacks
        stateMachine.AddTransition(groundAttack, airborne, new StateMachineSystem.FuncPredicate(() => { return airborneFlag; }));
        stateMachine.AddTransition(groundAttack, groundStunned, new StateMachineSystem.FuncPredicate(() => { return attackFlag; }));
        // Leaving an attack waits for attacking to clear, which EndAttackTrigger does when no
        // follow-up is buffered.
        stateMachine.AddTransition(groundAttack, jump, new StateMachineSystem.FuncPredicate(() => { return !attacking && CanJump(); }));
        stateMachine.AddTransition(groundAttack, idle, new StateMachineSystem.FuncPredicate(() => { return !attacking && MoveInput == Vector2.zero; }));
        stateMachine.AddTransition(groundAttack, walk, new StateMachineSystem.FuncPredicate(() => { return !attacking && MoveInput != Vector2.zero; }));

        //Stun
        stateMachine.AddTransition(groundStunned, airborne, new StateMachineSystem.FuncPredicate(() => { return airborneFlag; }));
        stateMachine.AddTransition(groundStunned, jump, new StateMachineSystem.FuncPredicate(() => { return !stunned && CanJump(); }));
        stateMachine.AddTransition(groundStunned, idle, new StateMachineSystem.FuncPredicate(() => { return !stunned && MoveInput == Vector2.zero; }));
        stateMachine.AddTransition(groundStunned, walk, new StateMachineSystem.FuncPredicate(() => { return !stunned && MoveInput != Vector2.zero; }));

        //Air Mode
        //Air
        stateMachine.AddTransition(airborne, landStunned, new StateMachineSystem.FuncPredicate(() => { return CanLand(); }));

        //Air Stunned
        stateMachine.AddTransition(landStunned, jump, new StateMachineSystem.FuncPredicate(() => { return !isLandStunned && CanJump(); }));
        stateMachine.AddTransition(landStunned, idle, new StateMachineSystem.FuncPredicate(() => { return !isLandStunned && MoveInput == Vector2.zero; }));
        stateMachine.AddTransition(landStunned, walk, new StateMachineSystem.FuncPredicate(() => { return !isLandStunned && MoveInput != Vector2.zero; }));

        stateMachine.SetState(idle);
    }

    private void Update()
    {
        stateMachine.Update();
        // hitCounter only grows for the player, so this timer runs only there. With _comboTime 2,
        // the first frame after 2 s without a hit resets the counter and fires OnHitCounterReset.
        if (hitCounter > 0)
        {
            comboTimer += Time.deltaTime;
            if (comboTimer > _comboTime)
            {
                hitCounter = 0;
                OnHitCounterReset?.Invoke();
                totalDamageThisCombo = 0;
                comboTimer = 0;
            }
        }
        if(IsOffMountain() && !isFallingOff)
        {
            _source.pitch = Random.Range(0.9f, 1.1f);
            _source.PlayOneShot(_screamSound);
            isFallingOff = true;
        }
    }

    private void FixedUpdate()
    {
        stateMachine.FixedUpdate();
    }
    #endregion

    #region Movement
    public void HandleGroundMovement()
    {
        // Velocity is set outright rather than forced, so movement stops the same frame input
        // returns to zero.
        Vector2 targetVelocity = MoveInput * _baseMovementSpeed;
        targetVelocity.y *= VERTICAL_MOVEMENT_SCALING_FACTOR;
        rb.linearVelocity = targetVelocity;

        // Walking updates the lane every frame, so vertical walking changes where later jumps
        // land.
        SetMovementYPlane();
        DetectDirectionChange();
    }

    public void Footstep()
    {
        _source.pitch = Random.Range(0.95f, 1.1f);
        _source.PlayOneShot(_footstepSounds[Random.Range(0, _footstepSounds.Length)]);
    }

    public void DetectDirectionChange()
    {
        // The guard matters because Mathf.Sign(0) returns 1: pure vertical input would otherwise
        // turn the fighter to face Right.
        if (MoveInput.x != 0)
            ChangeDirection((EDirectionFacing)Mathf.Sign(MoveInput.x));
    }

    /// <summary>
    /// Lands the headbutt queued by Headbutt: damages the held enemy, launches it forward, then
    /// releases the grab by nulling the reference and clearing the trigger.
    /// </summary>
    public void HeadbuttTrigger()
    {
        FindObjectOfType<CameraShake>().Shake(0.3f, 0.4f, 25);
        GameManager.instance.ImpactFrame(0.2f);
        _source.pitch = Random.Range(0.95f, 1.1f);
        _source.PlayOneShot(_heavyDamageSounds[Random.Range(0, _heavyDamageSounds.Length)]);
        currentGrabbedEnemy.TakeLightDamage();
        currentGrabbedEnemy.Health.TakeDamage(_headbuttDamage);
        totalDamageThisCombo += _headbuttDamage;

        if (_isPlayer)
        {
            GameManager.instance.DamageDealt += _headbuttDamage;
        }

        currentGrabbedEnemy.TakeForce(new Vector2((int)DirectionFacing * _headbuttForce.x, _headbuttForce.y));
        currentGrabbedEnemy = null;
        headbuttTrigger = false;
        AddToHitCounter();
    }

    /// <summary>
    /// With facing Right (1) and _throwForce (25, 12), the enemy receives (-25, 12), thrown behind.
    /// The grab is then released.
    /// </summary>
    public void ThrowTrigger()
    {
        FindObjectOfType<CameraShake>().Shake(0.15f, 0.15f, 5);
        _source.pitch = Random.Range(0.95f, 1.1f);
        _source.PlayOneShot(_throwEnemySound);
        currentGrabbedEnemy.TakeForce(new Vector2(-(int)DirectionFacing * _throwForce.x, _throwForce.y));
        currentGrabbedEnemy = null;
        throwTrigger = false;
    }

    /// <summary>
    /// Ends a knee: clears isKneeing so CanGrabKick allows another, drops input buffered during the
    /// knee, and returns to the grab pose.
    /// </summary>
    public void SetKneeingFlag()
    {
        isKneeing = false;
        attackQueued = false;
        MyAnimator.Play(GRAB_HASH);
    }

    /// <summary>
    /// Damage part of a knee started by GrabKick.
    /// </summary>
    public void Knee()
    {
        _source.pitch = Random.Range(0.95f, 1.1f);
        _source.PlayOneShot(_kneeSound);
        currentGrabbedEnemy.TakeLightDamage();
        currentGrabbedEnemy.Health.TakeDamage(_kneeDamage);
        totalDamageThisCombo += _kneeDamage;

        if (_isPlayer)
        {
            GameManager.instance.DamageDealt += _kneeDamage;
        }
        AddToHitCounter();
    }

    /// <summary>
    /// Chooses a grab action from horizontal input relative to facing: toward facing headbutts,
    /// none knees or uppercuts, away throws. Each needs a buffered attack, e.g. facing Left (-1)
    /// with MoveInput.x = 1 throws.
    /// </summary>
    public void Grab()
    {
        IsGrabbing = true;
        if (CanHeadbutt())
            Headbutt();
        else if (CanGrabKick())
            GrabKick();
        else if (CanThrow())
            Throw();
    }

    public bool CanHeadbutt()
    {
        // Compares the float input with an exact int, so partial analog input such as 0.5 matches
        // neither headbutt nor throw.
        return (int)DirectionFacing == MoveInput.x && CanAttack();
    }
    public bool CanGrabKick()
    {
        // !isKneeing stops a new knee starting before SetKneeingFlag ends the current one.
        return MoveInput.x == 0 && CanAttack() && !isKneeing;
    }
    public bool CanThrow()
    {
        return CanAttack() && (int)DirectionFacing == -MoveInput.x;
    }

    public void Headbutt()
    {
        _source.pitch = Random.Range(0.95f, 1.1f);
        _source.PlayOneShot(_throwPunchSounds[Random.Range(0, _throwPunchSounds.Length)]);
        headbuttTrigger = true;
    }

    public void Throw()
    {
        throwTrigger = true;
    }

    /// <summary>
    /// kneeCombo 0 and 1 produce knees, raising it to 2; the next call reaches the uppercut
    /// instead.
    /// </summary>
    public void GrabKick()
    {
        if(kneeCombo < 2)
        {
            isKneeing = true;
            attackQueued = false;
            _source.pitch = Random.Range(0.95f, 1.1f);
            _source.PlayOneShot(_throwPunchSounds[Random.Range(0, _throwPunchSounds.Length)]);
            MyAnimator.Play(KNEE_HASH);
            kneeCombo++;
            return;
        }

        // The grab-to-uppercut transition picks up uppercutFlag. This fighter's velocity is zeroed
        // before the impulse, so the launch height does not depend on prior motion.
        uppercutFlag = true;
        // A leftover jump cannot fire once the uppercut ends.
        jumpQueued = false;
        rb.linearVelocity = Vector2.zero;
        rb.AddForce(new Vector2((int)DirectionFacing * _uppercutForce.x, _uppercutForce.y), ForceMode2D.Impulse);
        _source.pitch = Random.Range(0.95f, 1.1f);
        _source.PlayOneShot(_throwPunchSounds[Random.Range(0, _throwPunchSounds.Length)]);
    }

    /// <summary>
    /// Needs currentGrabbedEnemy from the walk-to-grab predicate. It resets the knee count and
    /// marks the victim IsGrabbed, which moves the victim's idle or walk state to beingGrabbed.
    /// </summary>
    public void EnterGrab()
    {
        kneeCombo = 0;
        isKneeing = false;
        _source.pitch = Random.Range(0.95f, 1.1f);
        _source.PlayOneShot(_grabSound);
        rb.linearVelocity = Vector2.zero;
        currentGrabbedEnemy.IsGrabbed = true;
        // Snaps behind the victim on its y: victim at x = 2, facing Right, _grabDistance 0.6 puts
        // this fighter at x = 1.4.
        transform.position = new Vector3(CurrentGrabbedEnemy.transform.position.x + -(int)DirectionFacing * _grabDistance, CurrentGrabbedEnemy.transform.position.y);
        SetMovementYPlane();
    }

    public bool TryGetGrabbedEnemy(out Fighter fighter)
    {
        // Only the first collider on _attackLayer within _grabDistance, in the facing direction,
        // is considered.
        RaycastHit2D hit2D = Physics2D.Raycast(transform.position, new Vector2((int)DirectionFacing, 0), _grabDistance, _attackLayer);
        if (hit2D)
        {
            fighter = hit2D.collider.gameObject.GetComponent<Fighter>();

            if (fighter.CanBeGrabbed)
                return true;
        }

        fighter = null;
        return false;
    }
    #endregion

    #region Attack
    /// <summary>
    /// Plays the current entry and advances with wrap-around: with three entries, combo 2 plays
    /// entry 2 and becomes 0.
    /// </summary>
    public void GroundAttack()
    {
        MyAnimator.Play(_groundHitData[combo].AnimatorHash);
        attackQueued = false;
        attacking = true;
        combo++;
        combo %= _groundHitData.Length;
    }

    /// <summary>
    /// Each damageable fighter in range takes the damage of the entry just started. Dead or
    /// airborne targets are also knocked up.
    /// </summary>
    public void LightAttack()
    {
        //Sound effect
        _source.pitch = Random.Range(0.95f, 1.1f);
        _source.PlayOneShot(_throwPunchSounds[Random.Range(0, _throwPunchSounds.Length)]);
        Collider2D[] attackList = GetAttackList();
        bool hasHit = false;
        for (int i = 0; i < attackList.Length; i++)
        {
            // TryGetComponent skips non-Fighter colliders; CanBeDamaged skips targets that opt
            // out.
            if (attackList[i].TryGetComponent(out Fighter fighter) && fighter.CanBeDamaged)
            {
                fighter.TakeLightDamage();
                if (fighter.Health.IsDead || !fighter.IsGrounded)
                {
                    fighter.TakeForce(new Vector2((int)DirectionFacing * 1.5f, 11f));
                }
                AddToHitCounter();
                totalDamageThisCombo += _groundHitData[combo - 1].DamageValue;
                fighter.Health.TakeDamage(_groundHitData[combo - 1].DamageValue);

                if (_isPlayer)
                {
                    GameManager.instance.DamageDealt += _groundHitData[combo - 1].DamageValue;
                }
                hasHit = true;
            }
        }

        // The screen shakes either way, harder on a connection.
        if (hasHit)
        {
            FindObjectOfType<CameraShake>().Shake(0.15f, 0.3f, 25);
            GameManager.instance.ImpactFrame(0.05f);
        }
        else
            FindObjectOfType<CameraShake>().Shake(0.1f, 0.15f, 5);
    }

    /// <summary>
    /// Always uses the last combo entry's damage, because once the final entry starts combo has
    /// already wrapped to 0.
    /// </summary>
    public void HeavyAttack()
    {
        //Sound effect
        _source.pitch = Random.Range(0.95f, 1.1f);
        _source.PlayOneShot(_throwPunchSounds[Random.Range(0, _throwPunchSounds.Length)]);
        Collider2D[] attackList = GetAttackList();
        bool hasHit = false;
        for (int i = 0; i < attackList.Length; i++)
        {
            if (attackList[i].TryGetComponent(out Fighter fighter) && fighter.CanBeDamaged)
            {
                // Grounded targets are launched with 20 upward, already airborne ones with 11.
                if (fighter.IsGrounded)
                {
                    fighter.TakeForce(new Vector2((int)DirectionFacing * 1.5f, 20f));
                    fighter.TakeHeavyDamage();
                }
                else
                {
                    fighter.TakeHeavyDamage();
                    fighter.TakeForce(new Vector2((int)DirectionFacing * 1.5f, 11f));
                }
                hasHit = true;
                AddToHitCounter();
                totalDamageThisCombo += _groundHitData[^1].DamageValue;
                fighter.Health.TakeDamage(_groundHitData[^1].DamageValue);

                if (_isPlayer)
                {
                    GameManager.instance.DamageDealt += _groundHitData[^1].DamageValue;
                }
            }
        }

        if (hasHit)
        {
            FindObjectOfType<CameraShake>().Shake(0.25f, 0.4f, 25);
            GameManager.instance.ImpactFrame(0.2f);
        }
        else
            FindObjectOfType<CameraShake>().Shake(0.2f, 0.15f, 5);
    }

    /// <summary>
    /// At the end of an attack, chains the next combo entry if an attack was queued within
    /// _attackBufferTime. Otherwise it resets the combo and clears attacking so the state can exit.
    /// </summary>
    public void EndAttackTrigger()
    {
        if (!CanAttack())
        {
            combo = 0;
            attacking = false;
        }
        else
            GroundAttack();
    }

    /// <summary>
    /// Player only; each hit resets comboTimer, so the combo window counts from the latest hit.
    /// </summary>
    private void AddToHitCounter()
    {
        if (!_isPlayer)
            return;
        hitCounter++;
        OnHitCounterChanged?.Invoke(hitCounter);
        comboTimer = 0;
        if(hitCounter > maxHitCounter)
        {
            maxHitCounter = hitCounter;
            GameManager.instance.MaxCombo = maxHitCounter;
        }

        if(_isPlayer)
        {
            GameManager.instance.Hits++;
        }
    }

    private IEnumerator Flash()
    {
        _renderer.material = _damageFlashMaterial;
        // The realtime wait keeps the flash at 0.15 s regardless of Time.timeScale.
        yield return new WaitForSecondsRealtime(0.15f);
        _renderer.material = originalMaterial;
    }

    /// <summary>
    /// Builds a de-duplicated list: all ground-detector colliders, plus air-detector colliders
    /// belonging to airborne fighters.
    /// </summary>
    private Collider2D[] GetAttackList()
    {
        List<Collider2D> colliders = new List<Collider2D>();
        foreach (Collider2D hit in _hitDetector.Hits)
        {
            colliders.Add(hit);
        }
        foreach (Collider2D hit in _airHitDetector.Hits)
        {
            if(!colliders.Contains(hit))
            {
                if (hit.TryGetComponent(out Fighter fighter))
                {
                    if (!fighter.IsGrounded)
                    {
                        colliders.Add(hit);
                    }
                }
            }
        }

        return colliders.ToArray();
    }
    #endregion

    #region Stun

    /// <summary>
    /// Example: queued at time 10.00 with a 0.1 buffer, attacks are allowed through 10.10 and
    /// refused afterwards.
    /// </summary>
    public bool CanAttack()
    {
        if (!attackQueued)
            return false;
        if (Time.time - attackQueueTimestamp > _attackBufferTime)
            return false;
        return true;
    }

    public void QueueAttack()
    {
        attackQueued = true;
        attackQueueTimestamp = Time.time;
    }

    public void TakeLightDamage()
    {
        // StopAllCoroutines cancels a running Flash, and any other coroutine on this component,
        // before restarting the flash.
        StopAllCoroutines();
        StartCoroutine(Flash());
        _source.pitch = Random.Range(0.95f, 1.1f);
        _source.PlayOneShot(_takePunchSounds[Random.Range(0, _takePunchSounds.Length)]);
        // A hit during stun restarts the stun timer instead of raising attackFlag again.
        if (!stunned)
            attackFlag = true;
        else
            stunTimer = 0;
        // DOKill(true) completes the previous shake so the sprite returns to rest first; the new
        // shake ignores time scale.
        _spriteHolder.transform.DOKill(true);
        _spriteHolder.transform.DOShakePosition(0.4f, new Vector3(0.3f, 0), 55, 90, false, true).SetUpdate(UpdateType.Normal, true);
        Debug.Log("I just took light damage");
    }

    public void TakeHeavyDamage()
    {
        StopAllCoroutines();
        StartCoroutine(Flash());
        _source.pitch = Random.Range(0.95f, 1.1f);
        _source.PlayOneShot(_heavyDamageSounds[Random.Range(0, _heavyDamageSounds.Length)]);
        // Same stun rule as TakeLightDamage: fresh hits raise attackFlag, hits during stun restart
        // stunTimer.
        if (!stunned)
            attackFlag = true;
        else
            stunTimer = 0;
        _spriteHolder.transform.DOKill(true);
        _spriteHolder.transform.DOShakePosition(0.65f, new Vector3(0.5f, 0), 55, 90, false, true).SetUpdate(UpdateType.Normal, true);
        Debug.Log("I just took heavy damage");
    }

    public void QueueJump()
    {
        // Stores direction and time for HandleJumpFromQueue and CanJump.
        horizontalInputFromJumpQueue = MoveInput.x;
        jumpQueueTimestamp = Time.time;
        jumpQueued = true;
    }

    public void HandleAirMovement()
    {
        // The gravity scale changes at the apex: rising uses _jumpGravity, falling uses
        // _fallGravity.
        rb.gravityScale = rb.linearVelocityY > 0 ? _jumpGravity : _fallGravity;
    }

    public void HandleJumpFromQueue()
    {
        jumpQueued = false;
        // Velocity is zeroed so every jump has the same impulse, whatever the walking speed.
        rb.linearVelocity = Vector2.zero;
        rb.AddForce(new Vector2(horizontalInputFromJumpQueue * _jumpPower.x, _jumpPower.y), ForceMode2D.Impulse);
        _source.pitch = Random.Range(0.95f, 1.1f);
        _source.PlayOneShot(_jumpSound);
    }

    /// <summary>
    /// Raises airborneFlag, pushing the fighter's state machine to airborne, and cancels any queued
    /// jump. Gravity is zeroed here; HandleAirMovement is the method that sets a nonzero scale
    /// again.
    /// </summary>
    public void TakeForce(Vector2 forceAmount)
    {
        airborneFlag = true;
        jumpQueued = false;
        rb.gravityScale = 0;
        rb.linearVelocity = Vector2.zero;
        rb.AddForce(forceAmount, ForceMode2D.Impulse);
    }

    public bool CanJump()
    {
        if(!jumpQueued)
            return false;
        if(Time.time - jumpQueueTimestamp > _jumpBufferTime)
            return false;

        return true;
    }

    /// <summary>
    /// Entering ground stun clears attackFlag so it won't fire again, drops buffered attack and
    /// jump input, halts motion and records the lane.
    /// </summary>
    public void GroundStun()
    {
        stunned = true;
        attackFlag = false;
        attackQueued = false;
        jumpQueued = false;
        rb.linearVelocity = Vector2.zero;
        SetMovementYPlane();
    }

    float stunTimer = 0;
    /// <summary>
    /// Per-frame stun countdown; it clears stunned once _groundStunnedTime has passed.
    /// </summary>
    public void UpdateGroundStun()
    {
        stunTimer += Time.deltaTime;
        if(stunTimer > _groundStunnedTime)
        {
            stunTimer = 0;
            stunned = false;
        }
    }
    #endregion

    #region Direction Changers
    public void SetMovementYPlane()
    {
        currentYPlane = transform.position.y;
    }

    /// <summary>
    /// Flips the sprite holder's x scale and notifies OnDirectionChanged subscribers.
    /// </summary>
    public void ChangeDirection(EDirectionFacing direction)
    {
        directionFacing = direction;
        _spriteHolder.localScale = direction == EDirectionFacing.Left ? new Vector3(-1, 1, 1) : new Vector3(1, 1, 1);
        OnDirectionChanged?.Invoke(direction);
    }

    public void SetAnimationExitFlag()
    {
        animationExitFlag = true;
    }

    public void CancelAnimationExitFlag()
    {
        animationExitFlag = false;
    }
    #endregion

    #region Landing
    /// <summary>
    /// Ends a normal jump: snaps y back to the lane, stops motion and gravity, and sets
    /// landExitFlag to hold the land state.
    /// </summary>
    public void Land()
    {
        _source.pitch = Random.Range(0.95f, 1.1f);
        _source.PlayOneShot(_landSound);
        landExitFlag = true;
        rb.gravityScale = 0;
        rb.linearVelocity = Vector2.zero;
        transform.position = new Vector3(transform.position.x, CurrentYPlane);
    }
    public bool IsOffMountain()
    {
        // With _fallOffDistance 9, x = -9.5 counts as off the mountain only when
        // _canFallOffMountain is set.
        if (transform.position.x < -_fallOffDistance || transform.position.x > _fallOffDistance)
        {
            if(_canFallOffMountain)
                return true;
        }

        return false;
    }
    public bool CanLand()
    {
        // A fighter off the mountain never lands, so it keeps falling.
        if(IsOffMountain())
        {
            return false;
        }
        // Requiring downward velocity stops a launch that starts on the lane from counting as an
        // immediate landing.
        if (transform.position.y <= currentYPlane && rb.linearVelocityY < 0)
        {
            return true;
        }
        return false;
    }
    #endregion

    #region Kick
    /// <summary>
    /// Lets each collider be hit once per kick; EnterKick clears it for the next kick.
    /// </summary>
    List<Collider2D> alreadyKickedEnemies = new List<Collider2D>();
    public void EnterKick()
    {
        alreadyKickedEnemies.Clear();
    }
    /// <summary>
    /// Each call consumes the attack buffer and hits every new target whose y lies within
    /// _kickAttackYPlaneThreshold of this fighter's lane.
    /// </summary>
    public void HandleKick()
    {
        attackQueued = false;
        Collider2D[] attackList = GetAttackList();

        bool hasHit = false;
        for (int i = 0; i < attackList.Length; i++)
        {
            if(!alreadyKickedEnemies.Contains(attackList[i]))
            {
                if(Vector2.Distance(new Vector2(0, attackList[i].transform.position.y), new Vector2(0, currentYPlane)) > _kickAttackYPlaneThreshold)
                    continue;

                if (attackList[i].TryGetComponent(out Fighter fighter) && fighter.CanBeDamaged)
                {
                    stunned = false;
                    totalDamageThisCombo += _kickDamage;
                    fighter.TakeForce(new Vector2((int)DirectionFacing * 1.5f, 11f));
                    fighter.TakeHeavyDamage();
                    fighter.health.TakeDamage(_kickDamage);
                    hasHit = true;
                    alreadyKickedEnemies.Add(attackList[i]);
                    AddToHitCounter();
                    if (_isPlayer)
                    {
                        GameManager.instance.DamageDealt += _kickDamage;
                    }
                }
            }
        }

        // The screen shakes only when the kick connects.
        if (hasHit)
        {
            FindObjectOfType<CameraShake>().Shake(0.15f, 0.3f, 25);
        }
    }
    #endregion

    #region Land Stun
    bool isLandStunned;
    /// <summary>
    /// Ends a knockback: clears airborneFlag and attackFlag, restarts the get-up timer, shakes the
    /// sprite and snaps to the lane with gravity off.
    /// </summary>
    public void LandStunned()
    {
        _source.pitch = Random.Range(0.95f, 1.1f);
        _source.PlayOneShot(_landStunnedSound);
        isLandStunned = true;
        airborneFlag = false;
        attackFlag = false;
        landStunnedTimer = 0;
        _spriteHolder.transform.DOKill(true);
        _spriteHolder.transform.DOShakePosition(0.3f, new Vector3(0.3f, 0), 45, 90, false, true).SetUpdate(UpdateType.Normal, true);
        rb.gravityScale = 0;
        rb.linearVelocity = Vector2.zero;
        transform.position = new Vector3(transform.position.x, CurrentYPlane);
    }
    float landStunnedTimer = 0;
    /// <summary>
    /// Once _getUpTime has passed, a living fighter gets up; a dead one is handed to
    /// HealthModule.HandleDeath.
    /// </summary>
    public void LandStunnedUpdate()
    {
        landStunnedTimer += Time.deltaTime;
        if(landStunnedTimer > _getUpTime)
        {
            if(!health.IsDead)
                isLandStunned = false;
            else
            {
                health.HandleDeath();
            }
        }    
    }

    #endregion

    public void CancelLandExitFlag()
    {
        landExitFlag = false;
    }

    /// <summary>
    /// Clears the flag that triggered the uppercut transition and launches the held enemy with the
    /// same force GrabKick gave this fighter.
    /// </summary>
    public void EnterUppercut()
    {
        uppercutFlag = false;
        currentGrabbedEnemy.TakeForce(new Vector2((int)DirectionFacing * _uppercutForce.x, _uppercutForce.y));
    }

    /// <summary>
    /// Light damage stage of the uppercut on the held enemy.
    /// </summary>
    public void UppercutTrigger()
    {
        currentGrabbedEnemy.TakeLightDamage();
        totalDamageThisCombo += _uppercutDamage;

        currentGrabbedEnemy.Health.TakeDamage(_uppercutDamage);
        if (_isPlayer)
        {
            GameManager.instance.DamageDealt += _uppercutDamage;
        }
        AddToHitCounter();
        FindObjectOfType<CameraShake>().Shake(0.2f, 0.3f, 25);
        GameManager.instance.ImpactFrame(0.2f);
    }

    public void HeavyUppercutDamageTrigger()
    {
        currentGrabbedEnemy.TakeHeavyDamage();
        totalDamageThisCombo += _uppercutDamageHeavy;
        currentGrabbedEnemy.Health.TakeDamage(_uppercutDamageHeavy);
        if (_isPlayer)
        {
            GameManager.instance.DamageDealt += _uppercutDamageHeavy;
        }

        // Halves the vertical launch: a _uppercutForce.y of 12 gives 6.
        currentGrabbedEnemy.TakeForce(new Vector2((int)DirectionFacing * _uppercutForce.x, _uppercutForce.y / 2));
        AddToHitCounter();
        FindObjectOfType<CameraShake>().Shake(0.3f, 0.3f, 25);
        GameManager.instance.ImpactFrame(0.3f);
    }

    /// <summary>
    /// One step of the ground combo: AnimatorHash is an animator state name for Animator.Play,
    /// DamageValue the damage per target hit.
    /// </summary>
    [System.Serializable]
    public struct GroundHitData
    {
        public string AnimatorHash;
        public int DamageValue;
    }
}
