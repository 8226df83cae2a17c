/*
 * Drives scene 2, which holds live objects named "Player" and "Dummy" with FighterStateMachine
 * components, through the Play harness, then checks the state each fighter is in after timed key
 * presses. Fighter finds a fighter by object name, At turns an absolute unscaled time into a wait,
 * and Grabbed builds a fresh Play where the player already holds the dummy. Every test starts its
 * own Play, so no state carries over from one test to the next.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>The prototype fighters (jobs 19 and 20) and the rules of their grab.</summary>
public class PrototypeTests
{
    /// <summary>
    /// First throws if no live object has that name, so the test stops at the lookup rather than
    /// failing later on a null component.
    /// </summary>
    private static FighterStateMachine Fighter(string name) => EngineHost.Live.First(g => g.name == name).GetComponent<FighterStateMachine>();

    /// <summary>
    /// At 0.62 s of unscaled time, At(play, 0.75f) waits 0.13 s. If the time has already passed,
    /// the wait is negative and Wait takes no step.
    /// </summary>
    private static void At(Play play, float time) => play.Wait((float)(time - EngineHost.UnscaledTime));

    /// <summary>Walks right into the dummy, two units away, and grabs it.</summary>
    private static Play Grabbed(out FighterStateMachine player, out FighterStateMachine dummy)
    {
        var play = new Play(2);
        player = Fighter("Player");
        dummy = Fighter("Dummy");
        // No attack key is pressed, so the two asserts below require the grab to start just from
        // walking into the dummy during this hold.
        play.Hold(KeyCode.RightArrow, 0.3f);
        Assert.IsType<S_Grab>(player.CurrentState);
        Assert.IsType<S_Grabbed>(dummy.CurrentState);
        return play;
    }

    [Fact]
    public void Job19_LightChainEndsInAHeavyHitThatThrowsTheTargetWhoGetsUp()
    {
        var play = new Play(2);
        FighterStateMachine player = Fighter("Player"), dummy = Fighter("Dummy");
        At(play, 0.5f);
        play.Press(KeyCode.Z);
        Assert.IsType<S_GroundStunned>(dummy.CurrentState);
        // These presses fall at fixed absolute times 0.3 s apart, so the two steps each Press adds
        // do not push later presses back. The fourth Z overall is expected to be the heavy hit.
        foreach (float time in new[] { 0.75f, 1.05f, 1.35f })
        {
            At(play, time);
            play.Press(KeyCode.Z);
        }
        play.Wait(0.2f);
        Assert.True(play.Logged("Heavy Attack"));
        Assert.IsType<S_Thrown>(dummy.CurrentState);
        // The thrown dummy lies in GroundHurt 1.5 s later and is back to Idle after 2 more
        // seconds.
        play.Wait(1.5f);
        Assert.IsType<S_GroundHurt>(dummy.CurrentState);
        play.Wait(2);
        Assert.IsType<S_Idle>(dummy.CurrentState);

        play.Press(KeyCode.X);
        Assert.IsType<S_Jump>(player.CurrentState);
        play.Wait(2);
        Assert.IsType<S_Idle>(player.CurrentState);
        // After a 2 s jump the player must land exactly at y 0.
        Assert.Equal(0, player.transform.position.y);
    }

    [Fact]
    public void GrabWithTheSameFacingSlamsTheTargetBehind()
    {
        Play play = Grabbed(out FighterStateMachine player, out FighterStateMachine dummy);
        play.Press(KeyCode.Z);
        Assert.IsType<S_Slam>(player.CurrentState);
        play.Wait(1);
        // The dummy must end more than 2 units to the player's left, behind a player who walked
        // right.
        Assert.True(dummy.transform.position.x < player.transform.position.x - 2);
        Assert.IsType<S_Idle>(player.CurrentState);
        Assert.IsType<S_Idle>(dummy.CurrentState);
    }

    [Fact]
    public void JumpingOutOfAGrabLandsOnTheOtherSideThenAgainJumpsAway()
    {
        Play play = Grabbed(out FighterStateMachine player, out FighterStateMachine dummy);
        // Z is held across the X press so that both keys are down in the same step. The asserts
        // expect a jump-grab rather than a plain jump.
        EngineHost.SetKey(KeyCode.Z, true);
        play.Press(KeyCode.X);
        EngineHost.SetKey(KeyCode.Z, false);
        play.Wait(0.4f);
        Assert.IsType<S_JumpGrab>(player.CurrentState);
        // Within 2 decimal places, the player must land GrabDistance to the right of the dummy and
        // turn Left to face it.
        Assert.Equal(dummy.transform.position.x + player.GrabDistance, player.transform.position.x, 2);
        Assert.Equal(FighterStateMachine.EDirectionFacing.Left, player.DirectionFacing);
        play.Press(KeyCode.X);
        play.Wait(0.2f);
        Assert.IsType<S_Jump>(player.CurrentState);
        Assert.IsType<S_Idle>(dummy.CurrentState);
    }

    [Fact]
    public void GrabFacingEachOtherHeadbuttsWithoutDirectionAndThrowsBackwardAway()
    {
        // Each pass builds a fresh grab. With away false, Z is pressed with no direction held.
        // With away true, Left is held, away from the dummy on the right.
        foreach (bool away in new[] { false, true })
        {
            Play play = Grabbed(out FighterStateMachine player, out FighterStateMachine dummy);
            // Turning the dummy Left makes the two fighters face each other.
            dummy.ChangeDirection(FighterStateMachine.EDirectionFacing.Left);
            if (away)
                EngineHost.SetKey(KeyCode.LeftArrow, true);
            play.Press(KeyCode.Z);
            play.Wait(0.3f);
            EngineHost.SetKey(KeyCode.LeftArrow, false);
            Assert.IsType<S_Jump>(dummy.CurrentState);
            Assert.True(play.Logged(away ? "Throw backward" : "Headbutt"));
            // A headbutt must knock the dummy more than one unit to the right. A backward throw
            // must put it left of the player.
            Assert.True(away ? dummy.transform.position.x < player.transform.position.x : dummy.transform.position.x > player.transform.position.x + 1);
        }
    }

    [Fact]
    public void AGrabHeldPastMaxGrabTimePushesBothApart()
    {
        Play play = Grabbed(out FighterStateMachine player, out FighterStateMachine dummy);
        // The grab began during Grabbed's hold, so these two waits bracket MaxGrabTime: still
        // grabbed 0.2 s before it and released 0.1 s after it.
        play.Wait(dummy.MaxGrabTime - 0.2f);
        Assert.IsType<S_Grabbed>(dummy.CurrentState);
        play.Wait(0.3f);
        Assert.IsType<S_Jump>(dummy.CurrentState);
        Assert.IsType<S_Jump>(player.CurrentState);
        // The player must be pushed left (negative x velocity) and the dummy right.
        Assert.True(player.Rigidbody.linearVelocity.x < 0 && dummy.Rigidbody.linearVelocity.x > 0);
    }

    [Fact]
    public void Job20_FighterModuleMovesJumpsBlocksAndChainsPunches()
    {
        var play = new Play(2);
        // A bare module object with gravity off, so any change in height comes from FighterModule
        // itself.
        var go = new GameObject("Module", typeof(Rigidbody2D), typeof(FighterModule));
        go.GetComponent<Rigidbody2D>().gravityScale = 0;
        go.transform.position = new Vector3(0, -3);
        FighterModule module = go.GetComponent<FighterModule>();
        // 1 << layer turns the enemy layer index into the single-bit mask that the private
        // _attackLayer field holds.
        typeof(FighterModule).GetField("_attackLayer", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(module, (LayerMask)(1 << Scenes.EnemyLayer));
        play.Wait(0.1f);

        module.Move(1, 0);
        play.Wait(0.5f);
        module.Move(0, 0);
        play.Wait(0.1f);
        // Half a second at Move(1, 0) must end between 2.7 and 3.3, about 6 units per second.
        Assert.InRange(go.transform.position.x, 2.7f, 3.3f);

        module.Jump();
        play.Wait(0.4f);
        Assert.Equal(FighterModule.EAttackState.Jumping, module.CurrentAttackState);
        Assert.True(go.transform.position.y > -2);
        // Steps one frame at a time so the height is read on the exact frame Landing begins. With
        // gravity off, the module has to bring itself back to -3.
        while (module.CurrentAttackState != FighterModule.EAttackState.Landing)
            EngineHost.Step();
        Assert.Equal(-3, go.transform.position.y);
        // A second jump issued during Landing must still be taken.
        module.Jump();
        play.Wait(0.4f);
        Assert.Equal(FighterModule.EAttackState.Jumping, module.CurrentAttackState);
        while (module.CurrentAttackState != FighterModule.EAttackState.Idle)
            EngineHost.Step();

        module.Block();
        module.LightAttack();
        // A light attack made while blocking must leave the state Blocking.
        Assert.Equal(FighterModule.EAttackState.Blocking, module.CurrentAttackState);
        float x = go.transform.position.x;
        module.Move(1, 0);
        play.Wait(0.5f);
        module.Move(0, 0);
        // Walking while blocking must cover 1.3 to 1.7 units in 0.5 s, about half of the unblocked
        // 3.
        Assert.InRange(go.transform.position.x - x, 1.3f, 1.7f);
        module.Unblock();
        Assert.Equal(FighterModule.EAttackState.Idle, module.CurrentAttackState);

        go.transform.position = new Vector3(0, -3);
        module.LightAttack();
        play.Wait(0.05f);
        // A second LightAttack 0.05 s after the first must chain into Punch 2, and the module must
        // be Idle again within 0.6 s.
        module.LightAttack();
        play.Wait(0.6f);
        Assert.True(play.Logged("Punch 1"));
        Assert.True(play.Logged("Punch 2"));
        Assert.Equal(FighterModule.EAttackState.Idle, module.CurrentAttackState);

        module.Move(-1, 0);
        play.Wait(0.1f);
        // A move with no x part must keep the facing that the last leftward move set.
        module.Move(0, 1);
        play.Wait(0.1f);
        Assert.Equal(FighterModule.EDirectionFacing.Left, module.DirectionFacing);
    }
}
