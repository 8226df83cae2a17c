/*
 * Runs a grounded attack combo. Entry plays the first GroundAttackData entry with LightAttack.
 * After each attack's duration, a buffered press advances to the next entry, and the last entry
 * delivers HeavyAttack and restarts the combo.
 */
using UnityEngine;

public class S_Ground_Light : FighterState
{
    int attackCombo;
    float attackTimer;
    float attackDuration;

    public S_Ground_Light(FighterStateMachine ctx) : base(ctx) { }

    public override void EnterState()
    {
        Debug.Log("Entered attack state");
        ctx.IsGrounded = true;
        ctx.Rigidbody.linearVelocity = Vector2.zero;

        attackDuration = ctx.GroundAttackData[0].AttackDuration;
        ctx.MyRenderer.sprite = ctx.GroundAttackData[0].AttackSprite;
        ResetFlags();

        ctx.LightAttack();
    }

    public override void ExitState()
    {
        Debug.Log("Exited attack state");
    }

    public override void UpdateState()
    {
        attackTimer += Time.deltaTime;

        // The walk sprite is shown for the last 0.1 s of each attack.
        if (attackTimer > attackDuration - 0.1f)
            ctx.MyRenderer.sprite = ctx.WalkSprite;

        if (attackTimer < attackDuration) return;

        if (ctx.CanAttack())
        {
            attackCombo++;
            // With four entries, presses move attackCombo to 1 and then 2 as light hits. The press
            // reaching 3 (Length - 1) uses entry 3 for HeavyAttack and resets attackCombo to 0.
            if (attackCombo >= ctx.GroundAttackData.Length - 1)
            {
                attackDuration = ctx.GroundAttackData[attackCombo].AttackDuration;
                ctx.MyRenderer.sprite = ctx.GroundAttackData[attackCombo].AttackSprite;
                attackCombo = 0;
                ResetFlags();
                ctx.HeavyAttack();
                return;
            }

            attackDuration = ctx.GroundAttackData[attackCombo].AttackDuration;
            ResetFlags();
            ctx.LightAttack();
            ctx.MyRenderer.sprite = ctx.GroundAttackData[attackCombo].AttackSprite;
            return;
        }

        // When an attack ends without a new press, jump, walk and idle are tried in that order.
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

    void ResetFlags()
    {
        ctx.AttackQueued = false;
        attackTimer = 0;
    }

}
