/*
 * Runs a two-phase headbutt. After ctx.PreHeadbuttChargeTime on the charge sprite, it switches to
 * the headbutt sprite and launches the grabbed fighter as a jump along ctx's facing. After
 * ctx.PostHeadbuttTime more, it picks the next state from queued input.
 */
using DG.Tweening;
using UnityEngine;
public class S_Headbutt : FighterState
{
    private float time;
    private bool headbuttFlag;

    private FighterStateMachine grabbed;
    public S_Headbutt(FighterStateMachine ctx, FighterStateMachine grabbed) : base(ctx)
    {
        this.grabbed = grabbed;
    }
    public override void EnterState()
    {
        ctx.MyRenderer.sprite = ctx.PreHeadbuttSprite;
    }
    public override void UpdateState()
    {
        time += Time.deltaTime;
        if(time > ctx.PreHeadbuttChargeTime && !headbuttFlag)
        {
            headbuttFlag = true;
            // Resetting time lets the same counter measure the delay after the hit.
            time = 0;
            ctx.MyRenderer.sprite = ctx.HeadbuttSprite;
            grabbed.TransitionToState(new S_Jump(grabbed, new Vector2((int)ctx.DirectionFacing * ctx.HeadbuttForce.x, ctx.HeadbuttForce.y)));
        }

        if(time > ctx.PostHeadbuttTime && headbuttFlag)
        {
            // The order is attack, then jump, then walk if any movement is held, else idle; for
            // example, a queued jump with movement held leads to a jump, not a walk.
            if (ctx.CanAttack())
            {
                ctx.TransitionToState(new S_Ground_Light(ctx));
                return;
            }
            else if (ctx.CanJump())
            {
                ctx.TransitionToState(new S_Jump(ctx, new Vector2(ctx.HorizontalInputJumpQueue * ctx.HorizontalJumpPower, ctx.JumpPower)));
                return;
            }
            else if (ctx.MoveInput != Vector2.zero)
            {
                ctx.TransitionToState(new S_Walk(ctx));
                return;
            }
            else
            {
                ctx.TransitionToState(new S_Idle(ctx));
            }
        }        
    }
}
