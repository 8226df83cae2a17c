/*
 * Moves the fighter from input each frame. Before moving, it checks stun, attack, grab, jump and
 * stopping in priority order.
 */
using UnityEngine;

public class S_Walk : FighterState
{
    const float VERTICAL_MOVEMENT_SCALING_FACTOR = 0.6f;
    public S_Walk(FighterStateMachine ctx) : base(ctx) { }

    public override void EnterState()
    {
        Debug.Log("Entered Walk State");
        ctx.IsGrounded = true;
    }

    public override void ExitState()
    {
        Debug.Log("Exited Walk State");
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

        // Walking into a grounded fighter in range starts a grab. S_Grab casts again for the
        // target.
        if (ctx.TryGrab(out _))
        {
            ctx.TransitionToState(new S_Grab(ctx));
            return;
        }

        if (ctx.CanJump())
        {
            ctx.TransitionToState(new S_Jump(ctx, new Vector2(ctx.HorizontalInputJumpQueue * ctx.HorizontalJumpPower, ctx.JumpPower)));
            return;
        }

        if (ctx.MoveInput == Vector2.zero)
        {
            ctx.TransitionToState(new S_Idle(ctx));
            return;
        }

        Vector2 velocity = ctx.MoveInput * ctx.BaseMovementSpeed;
        // Depth movement is slower: input (1, 1) at speed 6 gives velocity (6, 3.6).
        velocity.y *= VERTICAL_MOVEMENT_SCALING_FACTOR;
        ctx.Rigidbody.linearVelocity = velocity;
        // The ground line follows y while walking in depth, so a later jump lands at the new
        // depth.
        ctx.SetMovementYPlane();

        if (ctx.MoveInput.x != 0)
            ctx.ChangeDirection((FighterStateMachine.EDirectionFacing)Mathf.Sign(ctx.MoveInput.x));
        ctx.MyRenderer.sprite = ctx.WalkSprite;

    }
}
