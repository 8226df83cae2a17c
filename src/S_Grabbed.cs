/*
 * Holds a grabbed fighter still until ctx.MaxGrabTime passes, then launches it and its grabber
 * apart as jumps in opposite horizontal directions.
 */
using UnityEngine;

public class S_Grabbed : FighterState
{
    private FighterStateMachine grabber;
    private float time;
    public S_Grabbed(FighterStateMachine ctx, FighterStateMachine grabber) : base(ctx)
    {
        this.grabber = grabber;
    }
    public override void EnterState()
    {
        ctx.Rigidbody.linearVelocity = Vector2.zero;
    }
    public override void UpdateState()
    {
        time += Time.deltaTime;
        if(time > ctx.MaxGrabTime)
        {
            // The grabber's facing, taken as an integer, sets the sign: the grabbed fighter is
            // pushed one way and the grabber the other, both with ctx's JumpPower.
            ctx.TransitionToState(new S_Jump(ctx, new Vector2((int)grabber.DirectionFacing * ctx.GrabHorizontalRepulsionForce, ctx.JumpPower)));
            grabber.TransitionToState(new S_Jump(grabber, new Vector2(-(int)grabber.DirectionFacing * ctx.GrabHorizontalRepulsionForce, ctx.JumpPower)));
        }
    }
    /// <summary>
    /// Setting time to zero restarts the full MaxGrabTime window.
    /// </summary>
    public void CancelGrabTimer()
    {
        time = 0;
    }
    
}
