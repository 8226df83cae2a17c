/*
 * Keeps a grounded fighter still. Each frame it checks stun, a buffered attack, a buffered jump
 * and movement input in that order, and leaves for the first that applies.
 */
using DG.Tweening;
using UnityEngine;

public class S_Idle : FighterState
{
    public S_Idle(FighterStateMachine ctx) : base(ctx) { }

    public override void EnterState()
    {
        Debug.Log("Entered Idle State");
        ctx.Rigidbody.linearVelocity = Vector2.zero;
        ctx.IsGrounded = true;
    }

    public override void ExitState()
    {
        Debug.Log("Exited Idle State");
    }

    public override void UpdateState()
    {
        if (ctx.StunnedFlag)
        {
            ctx.TransitionToState(new S_GroundStunned(ctx));
            return;
        }

        if (ctx.CanAttack())
        {
            ctx.TransitionToState(new S_Ground_Light(ctx));
            return;
        }

        if (ctx.CanJump())
        {
            ctx.TransitionToState(new S_Jump(ctx, new Vector2(ctx.HorizontalInputJumpQueue * ctx.HorizontalJumpPower, ctx.JumpPower)));
            return;
        }

        if (ctx.MoveInput != Vector2.zero)
        {
            ctx.TransitionToState(new S_Walk(ctx));
            return;
        }

        // With nothing to act on, the ground line is refreshed and velocity zeroed again every
        // frame.
        ctx.MyRenderer.sprite = ctx.IdleSprite;
        ctx.SetMovementYPlane();
        ctx.Rigidbody.linearVelocity = Vector2.zero;
    }
}
