/*
 * Checks game rules in two ways. StateMachine is tested bare, with Probe states logging each call.
 * The other rules run in scene 1, started in Playing with the spawner off and enemies placed by
 * hand. Asserts read health, states named in the log, GameManager counters and HUD texts, and use
 * reflection where a field is private.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using StateMachineSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The rules the jobs rest on: the state machine, combat, death, the end, pause, restart, AI and HUD.</summary>
public class RuleTests
{
    /// <summary>
    /// Writes each enter, exit and update into a shared list so the test can assert the exact order
    /// of calls.
    /// </summary>
    private class Probe : BaseState
    {
        private readonly string name;
        private readonly List<string> log;

        public Probe(StateMachine machine, string name, List<string> log) : base(machine)
        {
            this.name = name;
            this.log = log;
        }

        public override void OnEnter() => log.Add("enter " + name);
        public override void OnExit() => log.Add("exit " + name);
        public override void Update() => log.Add("update " + name);
    }

    [Fact]
    public void StateMachineTakesTheFirstHoldingTransitionInOrderThenUpdatesTheNewState()
    {
        var log = new List<string>();
        var machine = new StateMachine();
        Probe a = new Probe(machine, "a", log), b = new Probe(machine, "b", log), c = new Probe(machine, "c", log);
        bool leaveB = false;
        // The transitions out of a are added false-to-c, true-to-b, true-to-c. The expected log
        // picks b, so the first holding transition in insertion order wins.
        machine.AddTransition(b, a, new FuncPredicate(() => leaveB));
        machine.AddTransition(a, c, new FuncPredicate(() => false));
        machine.AddTransition(a, b, new FuncPredicate(() => true));
        machine.AddTransition(a, c, new FuncPredicate(() => true));
        machine.SetState(a);
        machine.Update();
        machine.Update();
        // The first Update leaves a and updates b in the same call, with no "update a". The second
        // Update stays in b while leaveB is false.
        Assert.Equal(new[] { "enter a", "exit a", "enter b", "update b", "update b" }, log);
        leaveB = true;
        machine.Update();
        Assert.Equal(new[] { "exit b", "enter a", "update a" }, log.Skip(5));
    }

    [Fact]
    public void AnAttackAfterTheChainEndedStartsAgainWithTheLeftPunch()
    {
        var play = Play.Playing();
        Fighter enemy = play.EnemyAhead();
        var sprites = new List<string>();
        for (int i = 0; i < 2; i++)
        {
            play.Press(KeyCode.J);
            play.Wait(0.1f);
            sprites.Add(play.Find("SpriteHolder").GetComponent<SpriteRenderer>().sprite.name);
            play.Wait(0.6f);
        }
        // Two separate presses 0.7 s apart must both show leftPunch 0.1 s in, meaning the chain
        // has reset. Neither hit may launch the enemy Airborne.
        Assert.Equal(new[] { "leftPunch", "leftPunch" }, sprites);
        Assert.Equal(48, enemy.Health.CurrentHealth);
        Assert.False(play.Logged("Enemy(Clone) entered the Airborne"));
    }

    [Fact]
    public void GrabNeedsTheSamePlaneAndJTowardTheFacingSideHeadbutts()
    {
        var play = Play.Playing();
        Fighter player = play.Player;
        Vector3 at = player.transform.position;
        // This enemy sits 0.6 above the player's plane, so walking into it must not start a grab.
        Fighter above = play.Enemy(at.x + 1.2f, at.y + 0.6f);
        play.Hold(KeyCode.RightArrow, 0.1f);
        Assert.False(player.IsGrabbing);
        Object.Destroy(above.gameObject);
        play.Wait(0.1f);

        Fighter enemy = play.EnemyAhead();
        EngineHost.SetKey(KeyCode.RightArrow, true);
        play.Wait(0.1f);
        Assert.True(player.IsGrabbing);
        // J toward the facing side is expected to cost 4 health and land the enemy more than 3
        // units ahead.
        play.Press(KeyCode.J);
        EngineHost.SetKey(KeyCode.RightArrow, false);
        play.Wait(0.8f);
        Assert.Equal(46, enemy.Health.CurrentHealth);
        Assert.True(enemy.transform.position.x > player.transform.position.x + 3);
        Assert.False(player.IsGrabbing);
    }

    [Fact]
    public void ThePlayersDeathEndsTheGameWithoutCountingAKill()
    {
        var play = Play.Playing();
        Fighter player = play.Player;
        Fighter enemy = play.EnemyAhead(0.8f);
        enemy.ChangeDirection(Fighter.EDirectionFacing.Left);
        // Zero health alone must leave the game Playing. The enemy's queued attack is expected to
        // destroy the player, which Unity's == then reports as null.
        player.Health.TakeDamage(player.Health.CurrentHealth);
        Assert.Equal(EGameState.Playing, play.Manager.CurrentGameState);
        enemy.QueueAttack();
        play.Wait(2.5f);
        Assert.True(player == null);
        Assert.Equal(EGameState.EndState, play.Manager.CurrentGameState);
        Assert.Equal(0, play.Manager.Kills);
    }

    [Fact]
    public void ThePlayerCannotFallOffTheMountain()
    {
        var play = Play.Playing();
        Fighter player = play.Player;
        // At (10, -1) the player is on the mountain, and a jump must land back at exactly -1.
        player.transform.position = new Vector3(10, -1);
        Assert.False(player.IsOffMountain());
        play.Press(KeyCode.K);
        play.Wait(1);
        Assert.Equal(-1, player.transform.position.y);
        Assert.True(play.Logged("Player entered the LandState"));
    }

    [Fact]
    public void TheEndScreenCountsKillsCombosHitsAndMountainThrows()
    {
        var play = Play.Playing();
        play.EnemyAhead();
        // Mash presses J 8 times (t = 0 to 0.56 in 0.08 steps), yet the end screen expects only 3
        // hits and a combo of 3.
        play.Mash(KeyCode.J, 0.6f);
        play.Wait(2.5f);
        play.EnemyAhead();
        play.GrabAndThrowBehind();
        play.Wait(1);
        // Zeroing the manager's Timer and waiting 5 s must bring up the end screen whose texts are
        // read below.
        play.Manager.Timer = 0;
        play.Wait(5);
        string[] texts = new[] { "Kills", "MaxCombo", "TotalHits", "MountainThrows" }.Select(n => play.Find(n).GetComponent<TextMeshProUGUI>().text).ToArray();
        Assert.Equal(new[] { "Kills: 1", "Max Combo: 3", "Total Hits: 3", "Mountain Throws: 1" }, texts);
    }

    [Fact]
    public void EscapeDoesNotPauseBeforeTheGameplay()
    {
        // At 1 s into scene 1, gameplay has not begun (Playing needs 5.1 s and Space). Escape must
        // leave timeScale at 1 and create no PauseHolder.
        var play = new Play(1);
        play.Wait(1);
        play.Press(KeyCode.Escape);
        Assert.Equal(1, Time.timeScale);
        Assert.Null(play.Find("PauseHolder"));
    }

    [Fact]
    public void RLoadsAFreshSceneAtAnyTime()
    {
        var play = Play.Playing();
        Fighter player = play.Player;
        play.EnemyAhead();
        play.Mash(KeyCode.J, 0.3f);
        play.Hold(KeyCode.LeftArrow, 0.3f);
        Assert.True(play.Manager.Hits > 0);
        GameManager old = play.Manager;
        // R must destroy the old manager and player and reset Hits to 0 in MainMenu. Manager and
        // Player re-read the scene, so they find the new objects, and a single Fighter means the
        // placed enemy is gone too.
        play.Press(KeyCode.R);
        Assert.True(old == null);
        Assert.True(player == null);
        Assert.Equal(0, play.Manager.Hits);
        Assert.Equal(EGameState.MainMenu, play.Manager.CurrentGameState);
        Assert.Equal(new Vector3(0, -1), play.Player.transform.position);
        Assert.Single(Object.FindObjectsOfType<Fighter>());
    }

    [Fact]
    public void EnemiesPatrolInsideTheEnemyBounds()
    {
        var play = Play.Playing();
        // Moving the player to y -30 puts it far from all three enemies, whose AI is left on.
        play.Player.transform.position = new Vector3(0, -30);
        Fighter[] enemies = { play.Enemy(-3, -1, ai: true), play.Enemy(3, 0, ai: true), play.Enemy(0, -2, ai: true) };
        Bounds bounds = play.Find("EnemyBounds").GetComponent<BoxCollider2D>().bounds;
        // Checked once a second for 20 s, each enemy must stay inside EnemyBounds with 0.2 of
        // slack.
        for (int i = 0; i < 20; i++)
        {
            play.Wait(1);
            foreach (Fighter enemy in enemies)
            {
                Assert.InRange(enemy.transform.position.x, bounds.min.x - 0.2f, bounds.max.x + 0.2f);
                Assert.InRange(enemy.transform.position.y, bounds.min.y - 0.2f, bounds.max.y + 0.2f);
            }
        }
        Assert.True(play.Logged("Enemy(Clone) entered the WalkState"));
    }

    [Fact]
    public void ComboCounterResetsAfterTwoSecondsAndTotalsEachHitOnce()
    {
        var play = Play.Playing();
        Fighter player = play.Player;
        TextMeshProUGUI text = play.Find("HitCounter").GetComponent<TextMeshProUGUI>();
        play.EnemyAhead(3.3f);
        play.JumpRightAndKick();
        play.Wait(0.8f);
        // The jump kick must total 5 damage. 2.6 s after it, the combo must be back to 0 and the
        // counter hidden, still showing "5 damage".
        Assert.Equal(5, player.TotalDamageThisCombo);
        play.Wait(1.8f);
        Assert.Equal("5 damage", text.text);
        Assert.Equal(0, player.TotalDamageThisCombo);
        Assert.False(text.enabled);

        Fighter enemy = play.EnemyAhead();
        // Here Mash presses J 4 times (t = 0, 0.08, 0.16, 0.24), yet the counter must read "2
        // hits".
        play.Mash(KeyCode.J, 0.3f);
        Assert.Equal("2 hits", text.text);
        Assert.True(text.enabled);
    }

    [Fact]
    public void EnemyHealthBubblesPopAtEachFifthOfMaxHealth()
    {
        var play = Play.Playing();
        Fighter enemy = play.Enemy(3, -1);
        Image Bubble(int i) => (Image)typeof(WorldSpaceHealthManager).GetField("bubble" + i, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(enemy.GetComponent<WorldSpaceHealthManager>());
        // One fifth of max health is 10, so 9 damage keeps bubble 5 and 10 pops it. 39 in total
        // leaves 11, above 10, so bubble 2 stays.
        enemy.Health.TakeDamage(9);
        play.Wait(0.3f);
        Assert.Equal("bubble", Bubble(5).sprite.name);
        enemy.Health.TakeDamage(1);
        play.Wait(0.3f);
        Assert.Equal("dead", Bubble(5).sprite.name);
        Assert.Equal("bubble", Bubble(4).sprite.name);
        enemy.Health.TakeDamage(29);
        play.Wait(0.3f);
        Assert.Equal(new[] { "dead", "dead", "dead", "bubble" }, new[] { 5, 4, 3, 2 }.Select(i => Bubble(i).sprite.name));
    }
}
