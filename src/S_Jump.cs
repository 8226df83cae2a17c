/*
 * Launches the fighter with an impulse on entry. Each frame it switches to fall gravity and the
 * fall sprite once vertical velocity turns negative, lands on reaching the ground line, and turns
 * toward horizontal input.
 */
using UnityEngine;

public class S_Jump : FighterState
{
    Vector2 jumpPower;

    public S_Jump(FighterStateMachine ctx, Vector2 jumpPower) : base(ctx)
    {
        this.jumpPower = jumpPower;
    }

    public override void EnterState()
    {
        Debug.Log("Entered jump state");
        ctx.IsGrounded = false;
        ctx.JumpQueued = false;

        ctx.Rigidbody.gravityScale = ctx.JumpGravity;
        ctx.Rigidbody.linearVelocity = Vector2.zero;
        ctx.Rigidbody.AddForce(jumpPower, ForceMode2D.Impulse);

        ctx.MyRenderer.sprite = ctx.JumpSprite;
    }

    public override void ExitState()
    {
        Debug.Log("Exited jump state");
    }

    public override void UpdateState()
    {
        if (ctx.Rigidbody.linearVelocityY < 0)
        {
            ctx.MyRenderer.sprite = ctx.FallSprite;
            ctx.Rigidbody.gravityScale = ctx.FallGravity;

        }

        // Checking for downward velocity stops a jump that starts exactly on the ground line from
        // landing on its first frame.
        if (ctx.transform.position.y <= ctx.CurrentYPlane && ctx.Rigidbody.linearVelocityY < 0)
        {
            ctx.TransitionToState(new S_Land(ctx));

        }

        if (ctx.MoveInput.x != 0)
            ctx.ChangeDirection((FighterStateMachine.EDirectionFacing)Mathf.Sign(ctx.MoveInput.x));
    }
}
