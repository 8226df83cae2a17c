/*
 * Defines BaseState subclasses that drive a Fighter through a StateMachine. On entry, each state
 * sets the fighter's grab, damage and grounded flags and plays a named animation on MyAnimator.
 * Per-frame work is passed to Fighter methods. The order of these steps differs between states:
 * some call their Fighter method before setting flags, others after. A Fighter method reading
 * those flags may therefore see the previous state's values or the new ones, depending on the
 * state. GrabState and GrabbedState raise a flag on entry and lower it in OnExit; Headbutt and
 * Throw call CancelAnimationExitFlag on exit.
 */
using System.Runtime.CompilerServices;
using DG.Tweening;
using StateMachineSystem;
using UnityEngine;

public class IdleState : BaseState
{
    public Fighter driver;

    public IdleState(StateMachine stateMachine, Fighter driver) : base(stateMachine)
    {
        this.driver = driver;
    }

    public override void OnEnter()
    {
        Debug.Log( driver.gameObject.name + " entered the " + this.GetType() );

        // Setting the rigidbody to not apply physics
        driver.Rigidbody.gravityScale = 0;
        // With gravity already off, zeroing velocity also removes motion carried over from a jump
        // or knockback.
        driver.Rigidbody.linearVelocity = Vector2.zero;

        // The current y becomes the fighter's ground line, which later states compare against.
        driver.SetMovementYPlane();

        // Play or transition animation
        driver.MyAnimator.Play("Idle");
        
        // Set fighterStateMachine flags
        driver.CanBeGrabbed = true;
        driver.CanBeDamaged = true;
        driver.IsGrounded = true;
    }
}

/// <summary>
/// Walking leaves gravity and velocity as they were on entry; HandleGroundMovement sets motion each
/// frame.
/// </summary>
public class WalkState : BaseState
{
    public Fighter driver;

    public WalkState(StateMachine stateMachine, Fighter driver) : base(stateMachine)
    {
        this.driver = driver;
    }

    public override void OnEnter()
    {
        Debug.Log( driver.gameObject.name + " entered the " + this.GetType() );

        // Play or transition animation
        driver.MyAnimator.Play("Walk");

        // Set fighterStateMachine flags
        driver.CanBeGrabbed = true;
        driver.CanBeDamaged = true;
        driver.IsGrounded = true;
    }

    public override void Update()
    {
        driver.HandleGroundMovement();
    }
}

public class JumpState : BaseState
{
    public Fighter driver;

    public JumpState(StateMachine stateMachine, Fighter driver) : base(stateMachine)
    {
        this.driver = driver;
    }

    public override void OnEnter()
    {
        Debug.Log( driver.gameObject.name + " entered the " + this.GetType() );

        // The jump is applied before the animation and flags change. The flags then keep the
        // fighter damageable but ungrabbable for the whole jump.
        driver.HandleJumpFromQueue();

        // Play or transition animation
        driver.MyAnimator.Play("Jump");

        // Set fighterStateMachine flags
        driver.CanBeDamaged = true;
        driver.CanBeGrabbed = false;
        driver.IsGrounded = false;

    }

    public override void Update()
    {
        driver.HandleAirMovement();
        // Facing can change mid-air here. The Update methods of Uppercut and Airborne call only
        // HandleAirMovement.
        driver.DetectDirectionChange();
    }
    
}

/// <summary>
/// The flags are set before EnterUppercut runs, so the fighter is already marked airborne and
/// undamageable when the move starts.
/// </summary>
public class Uppercut : BaseState
{
    public Fighter driver;

    public Uppercut(StateMachine stateMachine, Fighter driver) : base(stateMachine)
    {
        this.driver = driver;
    }

    public override void OnEnter()
    {   
        Debug.Log( driver.gameObject.name + " entered the " + this.GetType() );

        // Play or transition animation
        driver.MyAnimator.Play("Uppercut");

        // Set fighterStateMachine flags
        driver.CanBeGrabbed = false;
        driver.IsGrounded = false;
        driver.CanBeDamaged = false;

        driver.EnterUppercut();
        
    }

    public override void Update()
    {
        driver.HandleAirMovement();
    }
}

/// <summary>
/// Reuses the Thrown animation. The fighter stays damageable but cannot be grabbed while in this
/// state.
/// </summary>
public class Airborne : BaseState
{
    public Fighter driver;

    public Airborne(StateMachine stateMachine, Fighter driver) : base(stateMachine)
    {
        this.driver = driver;
    }

    public override void OnEnter()
    {   
        Debug.Log( driver.gameObject.name + " entered the " + this.GetType() );

        driver.MyAnimator.Play("Thrown");
        driver.CanBeDamaged = true;
        driver.CanBeGrabbed = false;
        driver.IsGrounded = false;
    }

    public override void Update()
    {
        driver.HandleAirMovement();
    }
}

/// <summary>
/// GroundStun runs before the flags are set. CanBeGrabbed is not touched, so it keeps the previous
/// state's value.
/// </summary>
public class GroundStunned : BaseState
{
    public Fighter driver;
    public GroundStunned(StateMachine stateMachine, Fighter driver) : base(stateMachine)
    {
        this.driver = driver;
    }
    public override void OnEnter()
    {   
        driver.GroundStun();
        // Play or transition animation
        driver.MyAnimator.Play("TakeDamage");
        // Set fighterStateMachine flags
        driver.CanBeDamaged = true;
        driver.IsGrounded = true;
    }
    public override void Update()
    {
        driver.UpdateGroundStun();
    }
}

public class LandState : BaseState
{
    public Fighter driver;

    public LandState(StateMachine stateMachine, Fighter driver) : base(stateMachine)
    {
        this.driver = driver;
    }

    public override void OnEnter()
    {
        Debug.Log( driver.gameObject.name + " entered the " + this.GetType() );

        // Land runs before the flags change, so it sees the values left by the previous state. The
        // flags then make the fighter neither grabbable nor damageable while landing.
        driver.Land();

        // Set fighterStateMachine flags
        driver.CanBeGrabbed = false;
        driver.MyAnimator.Play("Land");
        driver.CanBeDamaged = false;
        driver.IsGrounded = true;
    }
    
}

/// <summary>
/// The animation starts before LandStunned runs, and LandStunnedUpdate then runs every frame.
/// </summary>
public class LandStunnedState : BaseState
{
    public Fighter driver;

    public LandStunnedState(StateMachine stateMachine, Fighter driver) : base(stateMachine)
    {
        this.driver = driver;
    }

    public override void OnEnter()
    {   
        // Play or transition animation
        driver.MyAnimator.Play("LandStunned");
        driver.LandStunned();

        // Set fighterStateMachine flags
        driver.CanBeGrabbed = false;
        driver.CanBeDamaged = false;
        driver.IsGrounded = true;
    }

    public override void Update()
    {
        driver.LandStunnedUpdate();
    }

}

/// <summary>
/// Motion stops and the ground line is refreshed before GroundAttack runs. Only CanBeGrabbed is set
/// here; the damage and grounded flags keep the previous state's values.
/// </summary>
public class GroundAttack : BaseState
{
    public Fighter driver;
    int attackCombo;

    public GroundAttack(StateMachine stateMachine, Fighter driver) : base(stateMachine)
    {
        this.driver = driver;
    }

    public override void OnEnter()
    {
        Debug.Log( driver.gameObject.name + " entered the " + this.GetType() );

        driver.Rigidbody.linearVelocity = Vector2.zero;
        driver.SetMovementYPlane();
        driver.GroundAttack();

        // Set fighterStateMachine flags
        driver.CanBeGrabbed = true;
    }
}

/// <summary>
/// IsGrabbing is raised on entry and lowered in OnExit, and Grab runs every frame in between.
/// </summary>
public class GrabState : BaseState
{
    public Fighter driver;

    public GrabState(StateMachine stateMachine, Fighter driver) : base(stateMachine)
    {
        this.driver = driver;
    }

    public override void OnEnter()
    {
        Debug.Log( driver.gameObject.name + " entered the " + this.GetType() );

        driver.MyAnimator.Play("Grab");

        driver.EnterGrab();

        // Set fighterStateMachine flags
        driver.CanBeGrabbed = false;
        driver.CanBeDamaged = true;
        driver.IsGrounded = true;

        driver.IsGrabbing = true;
    }

    public override void Update()
    {
        driver.Grab();
    }

    public override void OnExit()
    {
        driver.IsGrabbing = false;
    }

}

/// <summary>
/// Velocity is zeroed and the ground line recorded. IsGrabbed is paired with the reset in OnExit.
/// </summary>
public class GrabbedState : BaseState
{
    public Fighter driver;

    public GrabbedState(StateMachine stateMachine, Fighter driver) : base(stateMachine)
    {
        this.driver = driver;
    }

    public override void OnEnter()
    {
        // Set fighterStateMachine flags
        driver.Rigidbody.linearVelocity = Vector2.zero;
        driver.SetMovementYPlane();
        driver.CanBeGrabbed = false;
        driver.CanBeDamaged = true;
        driver.IsGrounded = true;

        driver.IsGrabbed = true;

        Debug.Log("why no grab grab??");

        driver.MyAnimator.Play("Grabbed");

    }

    public override void OnExit()
    {
        driver.IsGrabbed = false;
    }


}

/// <summary>
/// EnterKick runs after the flags are set. Each frame, HandleKick runs before HandleAirMovement.
/// </summary>
public class Airkick : BaseState
{
    public Fighter driver;

    public Airkick(StateMachine stateMachine, Fighter driver) : base(stateMachine)
    {
        this.driver = driver;
    }

    public override void OnEnter()
    {
        driver.MyAnimator.Play("Airkick");
        
        driver.CanBeGrabbed = false;
        driver.IsGrounded = false;
        driver.CanBeDamaged = false;

        driver.EnterKick();
    }

    public override void Update()
    {
        driver.HandleKick();
        driver.HandleAirMovement();
    }

}

/// <summary>
/// Headbutt and Throw have the same shape: grounded, not grabbable, not damageable, with no
/// per-frame work and CancelAnimationExitFlag called on exit.
/// </summary>
public class Headbutt : BaseState
{
    public Fighter driver;

    public Headbutt(StateMachine stateMachine, Fighter driver) : base(stateMachine)
    {
        this.driver = driver;
    }

    public override void OnEnter()
    {
        driver.MyAnimator.Play("Headbutt");

        driver.CanBeGrabbed = false;
        driver.IsGrounded = true;
        driver.CanBeDamaged = false;
    }

    public override void OnExit()
    {
        driver.CancelAnimationExitFlag();
    }

}

public class Throw : BaseState
{
    public Fighter driver;

    public Throw(StateMachine stateMachine, Fighter driver) : base(stateMachine)
    {
        this.driver = driver;
    }

    public override void OnEnter()
    {
        driver.MyAnimator.Play("Throw");

        driver.CanBeGrabbed = false;
        driver.IsGrounded = true;
        driver.CanBeDamaged = false;
    }

    public override void OnExit()
    {
        driver.CancelAnimationExitFlag();
    }


}
