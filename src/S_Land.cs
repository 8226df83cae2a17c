/*
 * Snaps the fighter to its ground line with gravity off. After LandRecoveryTime it leaves for
 * attack, jump, walk or idle, in that order.
 */
using UnityEngine;

public class S_Land : FighterState
{
    float time;

    public S_Land(FighterStateMachine ctx) : base(ctx) { }

    public override void EnterState()
    {
        ctx.IsGrounded = true;
        ctx.Rigidbody.gravityScale = 0;
        ctx.Rigidbody.linearVelocity = Vector2.zero;
        // A fall can overshoot the ground line between frames; this restores y exactly.
        ctx.transform.position = new Vector3(ctx.transform.position.x, ctx.CurrentYPlane);
        time = 0;
    }

    public override void UpdateState()
    {
        time += Time.deltaTime;
        ctx.MyRenderer.sprite = ctx.LandedSprite;
        // A press still counts only if it is within its buffer time here, e.g. a jump pressed 0.15
        // s earlier with a 0.2 s buffer.
        if (time > ctx.LandRecoveryTime)
        {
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

            if (ctx.MoveInput.magnitude > 0)
            {
                ctx.TransitionToState(new S_Walk(ctx));
                return;
            }

            ctx.TransitionToState(new S_Idle(ctx));
        }
    }
}
