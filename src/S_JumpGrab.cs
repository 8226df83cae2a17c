/*
 * Hops the grabbing fighter over to the far side of the grabbed enemy with a DOTween jump, turning
 * it to face the enemy. After ctx.GrabJumpDuration, each queued jump repeats the hop. Once a hop
 * has been used, after 0.15 seconds the grab ends: the grabber jumps away from the enemy and the
 * enemy returns to idle.
 */
using UnityEngine;
using DG.Tweening;

public class S_JumpGrab : FighterState
{
    private FighterStateMachine grabbedEnemy;
    private float timer;
    private bool nextJump;
    private float nextJumpTimer;
    public S_JumpGrab(FighterStateMachine ctx, FighterStateMachine grabbedEnemy) : base(ctx)
    {
        this.grabbedEnemy = grabbedEnemy;
    }

    public override void EnterState()
    {
        ctx.GrabAttackCounter = 0;
        JumpOver();
    }
    public override void UpdateState()
    {
        timer += Time.deltaTime;
        if (timer < ctx.GrabJumpDuration)
            return;

        if (ctx.CanJump())
        {
            JumpOver();
            ctx.JumpQueued = false;
            nextJump = true;
        }

        if (nextJump)
        {
            nextJumpTimer += Time.deltaTime;
            if (nextJumpTimer >= 0.15f)
            {
                float dir;
                // The fighter jumps away from the enemy's side: 3 to the right if it is right of
                // the enemy, otherwise -3.
                if (ctx.transform.position.x > grabbedEnemy.transform.position.x)
                    dir = 3;
                else
                    dir = -3;
                // The 0.3 second hop may still be running, so it is stopped before the physics
                // jump starts.
                ctx.transform.DOKill();
                ctx.TransitionToState(new S_Jump(ctx, new Vector2(dir, ctx.JumpPower)));
                grabbedEnemy.TransitionToState(new S_Idle(grabbedEnemy));
            }
        }
    }
    private void JumpOver()
    {
        // From the right side the fighter lands GrabDistance to the enemy's left and faces right;
        // for example, with the enemy at x 5 and GrabDistance 1 it lands at x 4.
        if (ctx.transform.position.x > grabbedEnemy.transform.position.x)
        {
            ctx.ChangeDirection(FighterStateMachine.EDirectionFacing.Right);
            ctx.transform.DOJump(new Vector3(grabbedEnemy.transform.position.x - ctx.GrabDistance, grabbedEnemy.transform.position.y), jumpPower: 1f, 1, 0.3f); 
        }
        else
        {
            ctx.ChangeDirection(FighterStateMachine.EDirectionFacing.Left);
            ctx.transform.DOJump(new Vector3(grabbedEnemy.transform.position.x + ctx.GrabDistance, grabbedEnemy.transform.position.y), jumpPower: 1f, 1, 0.3f); 
        }
    }

}
