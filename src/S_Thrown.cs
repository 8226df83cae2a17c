/*
 * Handles knockback and knockdown. S_Thrown flies with JumpGravity, switches to FallGravity once
 * moving down, and lands when it reaches ctx.CurrentYPlane while falling. S_GroundHurt then lies
 * still with gravity off for ctx.GetUpTime before returning to idle.
 */
using UnityEngine;

public class S_Thrown : FighterState
{
    public S_Thrown(FighterStateMachine ctx) : base(ctx)
    {
        
    }
    public override void EnterState()
    {
        ctx.IsGrounded = false;
        ctx.Rigidbody.gravityScale = ctx.JumpGravity;
        ctx.MyRenderer.sprite = ctx.ThrownSprite;

    }
    public override void UpdateState()
    {
        if(ctx.Rigidbody.linearVelocityY < 0)
        {
            ctx.Rigidbody.gravityScale = ctx.FallGravity;
        }

        // Requiring downward velocity keeps a throw that starts at or below the plane from landing
        // on its first frame.
        if(ctx.transform.position.y <= ctx.CurrentYPlane && ctx.Rigidbody.linearVelocityY < 0)
        {
            ctx.TransitionToState(new S_GroundHurt(ctx));


        }
    }
}


public class S_GroundHurt : FighterState
{
    private float timer;
    public S_GroundHurt(FighterStateMachine ctx) : base(ctx)
    {

    }
    public override void EnterState()
    {
        Debug.Log("ohh im super hurt");
        ctx.StunnedFlag = false;
        ctx.Rigidbody.gravityScale = 0;
        ctx.Rigidbody.linearVelocity = Vector2.zero;
        ctx.MyRenderer.sprite = ctx.LayingDownSprite;
    }
    public override void UpdateState()
    {
        timer += Time.deltaTime;
        if(timer > ctx.GetUpTime)
        {
            ctx.StunnedFlag = false;
            ctx.TransitionToState(new S_Idle(ctx));

        }
    }

    
}
