/*
 * S_Grab holds an enemy in front of the fighter and, each frame, picks an action from the two
 * fighters' facings and the horizontal input. S_Slam moves the grabbed enemy through a chain of
 * tweens in a coroutine, then returns both fighters to S_Idle.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

// Script that decides when the opponent should be grabbed.
// Would be in charge of calling the S_Grabbed state in the enemy.
// Is called by the S_Walk upon detecting that an enemy is in range.
// Switches states when throwing the enemy or doing an attack

public class S_Grab : FighterState
{
    private FighterStateMachine grabbedEnemy;
    bool attacking;
    float grabAttackTimer;

    public S_Grab(FighterStateMachine ctx) : base(ctx) { }

    public override void EnterState()
    {
        ctx.IsGrounded = true;
        // S_Walk enters this state right after TryGrab succeeds on the same frame, so this second
        // cast finds the same target.
        ctx.TryGrab(out grabbedEnemy);
        ctx.Rigidbody.linearVelocity = Vector2.zero;
        // Facing Right with GrabDistance 0.6 and the enemy at x = 4 puts the grabber at x = 3.4,
        // on the enemy's y.
        ctx.transform.position = new Vector3(grabbedEnemy.transform.position.x + -(int)ctx.DirectionFacing * ctx.GrabDistance, grabbedEnemy.transform.position.y);
        ctx.SetMovementYPlane();
        ctx.MyRenderer.sprite = ctx.GrabSprite;

        grabbedEnemy.TransitionToState(new S_Grabbed(grabbedEnemy, ctx));

        Debug.Log("Entered grab state");
    }

    public override void ExitState()
    {
        Debug.Log("Entered exit state");
    }

    public override void UpdateState()
    {
        if (ctx.CanJump())
        {
            grabbedEnemy.CancelGrabTimer();
            ctx.TransitionToState(new S_JumpGrab(ctx, grabbedEnemy));
            ctx.JumpQueued = false;
            return;
        }

        grabAttackTimer -= Time.deltaTime;

        Debug.Log(ctx.DirectionFacing + " " + grabbedEnemy.DirectionFacing);

        // The grabber stands behind the enemy along its own facing, so equal facings mean the
        // enemy's back is turned.
        if (ctx.DirectionFacing == grabbedEnemy.DirectionFacing)
        {
            if (ctx.CanAttack())
            {
                ctx.TransitionToState(new S_Slam(ctx, grabbedEnemy));
                ctx.AttackQueued = false;
            }

        }
        else if ((int)ctx.DirectionFacing == ctx.MoveInput.x)
        {
            if (grabAttackTimer <= 0 && ctx.CanAttack())
            {
                ctx.LightAttack(grabbedEnemy);
                ctx.AttackQueued = false;
                grabAttackTimer = ctx.GrabAttackTime;
                ctx.GrabAttackCounter++;
            }
        }

        else if (ctx.MoveInput.x == 0)
        {
            if (ctx.CanAttack())
            {
                Debug.Log("Headbutt");
                ctx.TransitionToState(new S_Headbutt(ctx, grabbedEnemy));
                ctx.AttackQueued = false;
            }
        }

        else if (ctx.CanAttack())
        {
            Debug.Log("Throw backward");
            grabbedEnemy.TransitionToState(new S_Jump(grabbedEnemy, new Vector2(-(int)ctx.DirectionFacing * ctx.ThrowForce.x, ctx.ThrowForce.y)));
            ctx.TransitionToState(new S_Idle(ctx));
            ctx.AttackQueued = false;
        }

    }
}

public class S_Slam : FighterState
{
    FighterStateMachine grabbedEnemy;
    public S_Slam(FighterStateMachine ctx, FighterStateMachine grabbedEnemy) : base(ctx)
    {
        this.grabbedEnemy = grabbedEnemy;
    }

    public override void EnterState()
    {
        ctx.StartCoroutine(ISlam());
    }

    /// <summary>
    /// Lifts the enemy 1 unit over 0.2 s, moves it 1.5 units behind the grabber in 0.1 s, then
    /// jump-tweens it 2 more units back. Both fighters go idle only after the final tween
    /// completes.
    /// </summary>
    IEnumerator ISlam()
    {
        grabbedEnemy.transform.DOMove(new Vector3(ctx.transform.position.x, ctx.transform.position.y + 1), 0.2f).SetEase(Ease.OutQuad);
        yield return new WaitForSeconds(0.2f);
        float targetX = ctx.transform.position.x - (int)ctx.DirectionFacing * 1.5f;
        yield return grabbedEnemy.transform.DOMove(new Vector3(targetX, ctx.transform.position.y), 0.1f).SetEase(Ease.Linear).WaitForCompletion();
        float jumpTargetX = targetX - (int)ctx.DirectionFacing * 2;
        yield return grabbedEnemy.transform.DOJump(new Vector3(jumpTargetX, ctx.transform.position.y), 1, 1, 0.3f)
        .SetEase(Ease.OutQuad).WaitForCompletion();
        ctx.TransitionToState(new S_Idle(ctx));
        grabbedEnemy.TransitionToState(new S_Idle(grabbedEnemy));
    }

}
