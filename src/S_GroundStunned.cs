/*
 * Two stun states share this file. S_GroundStunned freezes a grounded fighter on its hurt sprite
 * for ctx.GroundStunTime and then returns it to idle. S_AirStunned holds an airborne fighter in
 * place for ctx.AirborneStunTime, then restores its saved velocity and hands it to S_Thrown. Both
 * states clear ctx.StunnedFlag on entry.
 */
using UnityEngine;

/// <summary>
/// Short state where character is simply frozen
/// </summary>
public class S_GroundStunned : FighterState
{
    private float timer;

    public S_GroundStunned(FighterStateMachine ctx) : base(ctx)
    {
    }
    public override void EnterState()
    {
        Debug.Log("Entered Stunned state");
        ctx.IsGrounded = true;
        Stun();
    }

    public override void UpdateState()
    {
        timer += Time.deltaTime;
        if (timer > ctx.GroundStunTime)
        {
            ctx.TransitionToState(new S_Idle(ctx));
        }
    }

    private void Stun()
    {
        ctx.Rigidbody.linearVelocity = Vector2.zero;
        ctx.StunnedFlag = false;
        ctx.MyRenderer.sprite = ctx.HurtSprite;
        timer = 0;
    }
}

public class S_AirStunned : FighterState
{
    private Vector2 velocityBeforeStun;
    private float timer;

    public S_AirStunned(FighterStateMachine ctx) : base(ctx)
    {
    }

    public override void EnterState()
    {
        ctx.IsGrounded = false;
        velocityBeforeStun = ctx.Rigidbody.linearVelocity;
        ctx.Rigidbody.linearVelocity = Vector2.zero;
        ctx.StunnedFlag = false;
    }


    public override void UpdateState()
    {
        // If StunnedFlag is set again during the stun, velocity is zeroed again; the timer still
        // counts from entry, so the stun does not last longer.
        if (ctx.StunnedFlag)
        {
            ctx.Rigidbody.linearVelocity = Vector2.zero;
            ctx.StunnedFlag = false;
        }

        timer += Time.deltaTime;
        if (timer > ctx.AirborneStunTime)
        {
            ctx.Rigidbody.linearVelocity = velocityBeforeStun;
            ctx.TransitionToState(new S_Thrown(ctx));
        }
    }

}
