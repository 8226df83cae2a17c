/// <summary>
/// Base of the prototype fighter's states. Run by FighterStateMachine
/// </summary>
public abstract class FighterState
{
    protected FighterStateMachine ctx;

    public FighterState(FighterStateMachine ctx)
    {
        this.ctx = ctx;
    }

    public virtual void EnterState() { }
    public virtual void ExitState() { }
    public virtual void UpdateState() { }
    public virtual void FixedUpdateState() { }
}
