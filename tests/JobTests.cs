using System.Collections.Generic;
using System.Linq;
using TMPro;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>One short test for each job of the game scene and the start menu (shared/JOBS.md 1-18).</summary>
public class JobTests
{
    [Fact]
    public void Job01_TitleSlamsInAndAKeyAfterFiveSecondsStartsTheCutscene()
    {
        var play = new Play(1);
        play.Wait(1.9f);
        Assert.Null(play.Find("RUMBLE"));
        play.Wait(0.2f);
        Assert.NotNull(play.Find("RUMBLE"));
        Assert.Null(play.Find("JACK"));
        play.Wait(1.1f);
        Assert.NotNull(play.Find("JACK"));
        Assert.False(play.Find("PressToStart").GetComponent<TextMeshProUGUI>().enabled);
        play.Wait(1.1f);
        Assert.True(play.Find("PressToStart").GetComponent<TextMeshProUGUI>().enabled);
        play.Press(KeyCode.Space);
        Assert.Equal(EGameState.MainMenu, play.Manager.CurrentGameState);
        play.Wait(0.8f);
        play.Press(KeyCode.Space);
        Assert.Equal(EGameState.Cutscene, play.Manager.CurrentGameState);
    }

    [Fact]
    public void Job02_CutsceneShowsThePlayerAndTheTimerCountsDown()
    {
        var play = new Play(1);
        play.Wait(5.1f);
        play.Press(KeyCode.Space);
        Assert.False(play.Find("Flames").GetComponent<SpriteRenderer>().enabled);
        SpriteRenderer hero = play.Find("Hero").GetComponent<SpriteRenderer>();
        play.Wait(1.6f);
        Assert.Equal("hero_kneeling", hero.sprite.name);
        Assert.NotNull(play.Find("UIHolder"));
        Assert.Null(play.Find("MenuHolder"));
        play.Wait(1.5f);
        Assert.Equal(EGameState.Playing, play.Manager.CurrentGameState);
        Assert.False(hero.enabled);
        Assert.True(play.Find("SpriteHolder").GetComponent<SpriteRenderer>().enabled);
        int timer = play.Manager.Timer;
        play.Wait(2.5f);
        Assert.InRange(timer - play.Manager.Timer, 2, 3);
    }

    [Fact]
    public void Job03_ArrowsAndWasdWalkTheWayThePlayerFaces()
    {
        var play = Play.Playing();
        Fighter player = play.Player;
        Vector3 start = player.transform.position;
        play.Hold(KeyCode.D, 0.5f);
        Assert.InRange(player.transform.position.x - start.x, 3.0f, 3.6f);
        play.Hold(KeyCode.UpArrow, 0.5f);
        Assert.InRange(player.transform.position.y - start.y, 1.8f, 2.2f);
        Assert.Equal(Fighter.EDirectionFacing.Right, player.DirectionFacing);
        play.Hold(KeyCode.A, 0.1f);
        Assert.Equal(Fighter.EDirectionFacing.Left, player.DirectionFacing);
        Assert.Equal(-1, play.Find("SpriteHolder").transform.localScale.x);
    }

    [Fact]
    public void Job04_JumpLandsOnItsPlaneAndTheAirKickLaunches()
    {
        var play = Play.Playing();
        Fighter player = play.Player;
        float plane = player.transform.position.y;
        play.Press(KeyCode.K);
        play.Wait(0.2f);
        Assert.True(player.transform.position.y > plane + 1);
        play.Wait(0.7f);
        Assert.Equal(plane, player.transform.position.y, 3);
        Assert.True(play.Logged("Player entered the LandState"));

        Fighter enemy = play.EnemyAhead(3.3f);
        play.JumpRightAndKick();
        play.Wait(0.6f);
        Assert.Equal(45, enemy.Health.CurrentHealth);
        Assert.True(play.Logged("Enemy(Clone) entered the Airborne"));
    }

    [Fact]
    public void Job05_GroundComboHitsLightThenLaunchesWithPulseAndImpactFrame()
    {
        var play = Play.Playing();
        Fighter enemy = play.EnemyAhead();
        play.Press(KeyCode.J);
        while (enemy.Health.CurrentHealth == 50)
            EngineHost.Step();
        Assert.Equal(0, Time.timeScale);
        Assert.True(play.Find("SceneCamera").GetComponent<CinemachineCamera>().Lens.OrthographicSize < 6);
        play.Mash(KeyCode.J, 1.6f);
        Assert.Equal(43, enemy.Health.CurrentHealth);
        Assert.Equal(4, play.Manager.Hits);
        Assert.Equal(4, play.Manager.MaxCombo);
        Assert.Equal(7, play.Manager.DamageDealt);
        Assert.True(play.Logged("Enemy(Clone) entered the Airborne"));
    }

    [Fact]
    public void Job06_GrabThenKneeKneeUppercut()
    {
        var play = Play.Playing();
        Fighter player = play.Player;
        Fighter enemy = play.EnemyAhead();
        play.Hold(KeyCode.RightArrow, 0.15f);
        Assert.True(player.IsGrabbing);
        Assert.True(enemy.IsGrabbed);
        play.Press(KeyCode.J);
        play.Wait(0.4f);
        play.Press(KeyCode.J);
        play.Wait(0.4f);
        play.Press(KeyCode.J);
        play.Wait(1.2f);
        Assert.True(play.Logged("Player entered the Uppercut"));
        Assert.Equal(50 - 3 - 3 - 4 - 5, enemy.Health.CurrentHealth);
        Assert.Equal(4, play.Manager.Hits);
    }

    [Fact]
    public void Job07_LightHitStunsAndAHitWithNoHealthLeftLaunchesAndRemoves()
    {
        var play = Play.Playing();
        Fighter enemy = play.EnemyAhead();
        play.Press(KeyCode.J);
        play.Wait(0.2f);
        Assert.True(enemy.IsStunned);
        play.Wait(0.6f);
        Assert.False(enemy.IsStunned);

        enemy.Health.TakeDamage(enemy.Health.CurrentHealth);
        play.Press(KeyCode.J);
        play.Wait(0.9f);
        Assert.Equal("landStun", SpriteOf(enemy));
        play.Wait(1.5f);
        Assert.True(enemy == null);
        Assert.Equal(1, play.Manager.Kills);
    }

    [Fact]
    public void Job08_EveryHitSpawnsItsDamageNumber()
    {
        var play = Play.Playing();
        Fighter enemy = play.EnemyAhead();
        play.Press(KeyCode.J);
        play.Wait(0.2f);
        GameObject marker = play.Find("Hitmarker(Clone)");
        Assert.Equal("1", marker.GetComponent<TextMeshPro>().text);
        Assert.InRange(marker.transform.position.x, enemy.transform.position.x - 0.2f, enemy.transform.position.x + 0.2f);
        play.Wait(0.7f);
        Assert.Null(play.Find("Hitmarker(Clone)"));
    }

    [Fact]
    public void Job09_ClimbersComeEveryTwoSecondsAndBecomeEnemies()
    {
        var play = Play.Playing(spawner: true);
        Assert.Single(Climbers());
        play.Wait(2);
        Assert.Equal(2, Climbers().Count());
        play.Wait(2.5f);
        Fighter enemy = Object.FindObjectsOfType<Fighter>().First(f => f != play.Player);
        Assert.Contains(enemy.transform.position.y, new[] { -1f, 0f });
        Assert.InRange(enemy.transform.position.x, -9, 9);
    }

    [Fact]
    public void Job10_EnemiesPatrolThenChaseAndAttack()
    {
        var play = Play.Playing();
        Fighter enemy = play.Enemy(4, 0, ai: true);
        Vector3 start = enemy.transform.position;
        play.Wait(4);
        Assert.NotEqual(start, enemy.transform.position);
        for (int i = 0; i < 30 && play.Player.Health.CurrentHealth == 5; i++)
            play.Wait(1);
        Assert.True(play.Player.Health.CurrentHealth < 5);
        Assert.True(play.Logged("Enemy(Clone) entered the GroundAttack"));
    }

    [Fact]
    public void Job11_AnEnemyThrownOffTheMountainFallsIntoTheKillPlane()
    {
        var play = Play.Playing();
        Fighter enemy = play.EnemyAhead();
        play.GrabAndThrowBehind();
        Assert.True(enemy.IsOffMountain());
        play.Wait(1);
        Assert.True(enemy == null);
        Assert.Equal(1, play.Manager.Kills);
        Assert.Equal(1, play.Manager.MountainTosses);
    }

    [Fact]
    public void Job12_ComboCounterGrowsZoomsBringsBarsAndShowsTheDamage()
    {
        var play = Play.Playing();
        play.EnemyAhead();
        play.EnemyAhead();
        TextMeshProUGUI text = play.Find("HitCounter").GetComponent<TextMeshProUGUI>();
        play.Press(KeyCode.J);
        play.Wait(0.2f);
        Assert.True(text.enabled);
        Assert.Equal("2 hits", text.text);
        Transform bars = play.Find("Bars").transform;
        Assert.Equal(0, bars.localEulerAngles.z);
        play.Mash(KeyCode.J, 0.7f);
        Assert.Equal("6 hits", text.text);
        Assert.Equal(3, System.Math.Abs(bars.localEulerAngles.z));
        Assert.True(play.Find("Mixer").GetComponent<CinemachineMixingCamera>().Weight1 > 0);
        play.Wait(2.1f);
        Assert.Equal($"{play.Manager.DamageDealt} damage", text.text);
        play.Wait(1.6f);
        Assert.False(text.enabled);
        Assert.Equal(0, bars.localEulerAngles.z);
    }

    [Fact]
    public void Job13_HudFollowsTheTimerAndHealthBubblesPop()
    {
        var play = Play.Playing();
        int timer = play.Manager.Timer;
        Assert.Equal((timer % 10).ToString(), play.Find("TimerOnes").GetComponent<Image>().sprite.name);
        Assert.Equal((timer / 10).ToString(), play.Find("TimerTens").GetComponent<Image>().sprite.name);

        play.Player.Health.TakeDamage(1);
        play.Wait(0.1f);
        Assert.Equal("pop", play.Find("Bubble5").GetComponent<Image>().sprite.name);
        play.Wait(0.2f);
        Assert.Equal("dead", play.Find("Bubble5").GetComponent<Image>().sprite.name);
        Assert.Equal("bubble", play.Find("Bubble4").GetComponent<Image>().sprite.name);

        Fighter enemy = play.EnemyAhead();
        Assert.Null(play.Find("HealthCanvas"));
        play.Press(KeyCode.J);
        play.Wait(0.3f);
        Assert.NotNull(play.Find("HealthCanvas"));
        play.Wait(5.5f);
        Assert.Null(play.Find("HealthCanvas"));
    }

    [Fact]
    public void Job14_EscapePausesUntilResumeAndPTogglesTheOtherMenu()
    {
        var play = Play.Playing();
        play.Press(KeyCode.Escape);
        Assert.Equal(0, Time.timeScale);
        Assert.NotNull(play.Find("PauseHolder"));
        float time = Time.time;
        int timer = play.Manager.Timer;
        play.Wait(2);
        Assert.Equal(time, Time.time);
        Assert.Equal(timer, play.Manager.Timer);
        Assert.True(EngineHost.Click("Resume"));
        play.Wait(0.1f);
        Assert.Equal(1, Time.timeScale);
        Assert.Null(play.Find("PauseHolder"));

        play.Press(KeyCode.P);
        Assert.NotNull(play.Find("PauseMenu"));
        Assert.Equal(0, Time.timeScale);
        play.Press(KeyCode.P);
        Assert.Null(play.Find("PauseMenu"));
        Assert.Equal(1, Time.timeScale);

        play.Press(KeyCode.Escape);
        Assert.True(EngineHost.Click("Quit"));
        Assert.True(EngineHost.QuitRequested);
    }

    [Fact]
    public void Job15_TimeUpShowsTheStatsOneByOneThenAnyKeyReloads()
    {
        var play = Play.Playing();
        play.Manager.Timer = 1;
        while (play.Manager.CurrentGameState != EGameState.EndState)
            EngineHost.Step();
        Assert.Equal(0, play.Manager.Timer);
        play.Wait(1.7f);
        Assert.Equal(new[] { "Kills: 0" }, StatTexts(play));
        play.Wait(1.8f);
        Assert.Equal(new[] { "Kills: 0", "Max Combo: 0", "Total Hits: 0", "Mountain Throws: 0" }, StatTexts(play));
        Assert.Null(play.Find("PressAnyKey"));
        play.Wait(0.6f);
        Assert.NotNull(play.Find("PressAnyKey"));
        GameManager ended = play.Manager;
        play.Press(KeyCode.Space);
        play.Wait(0.1f);
        Assert.True(ended == null);
        Assert.Equal(EGameState.MainMenu, play.Manager.CurrentGameState);
        Assert.Equal(99, play.Manager.Timer);

        play.Press(KeyCode.E);
        play.Wait(0.1f);
        Assert.True(EngineHost.Click("Return"));
        play.Wait(0.1f);
        Assert.Equal("Start", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void Job16_CloudsDriftRightAndGoPastX24()
    {
        var play = new Play(1);
        play.Wait(0.04f);
        Cloud[] first = Object.FindObjectsOfType<Cloud>();
        Assert.Equal(10, first.Length);
        Cloud rightmost = first.OrderBy(c => c.transform.position.x).Last();
        float x = rightmost.transform.position.x;
        play.Wait(0.72f);
        Assert.Equal(14, Object.FindObjectsOfType<Cloud>().Length);
        Assert.True(rightmost.transform.position.x > x);
        play.Wait((24 - x) / 4 + 0.1f);
        Assert.True(rightmost == null);
        Assert.All(Object.FindObjectsOfType<Cloud>(), c => Assert.True(c.transform.position.x <= 24));
    }

    [Fact]
    public void Job17_AnimationEventsSwapSpritesAndGroundedFightersSortByY()
    {
        var play = Play.Playing();
        SpriteRenderer sprite = play.Find("SpriteHolder").GetComponent<SpriteRenderer>();
        var seen = new HashSet<string>();
        EngineHost.SetKey(KeyCode.UpArrow, true);
        for (int i = 0; i < 25; i++)
        {
            EngineHost.Step();
            seen.Add(sprite.sprite.name);
        }
        EngineHost.SetKey(KeyCode.UpArrow, false);
        Assert.Superset(new HashSet<string> { "walk0", "walk1", "walk2", "walk3" }, seen);
        Assert.Equal(-(int)(play.Player.transform.position.y * 1000), sprite.sortingOrder);
    }

    [Fact]
    public void Job18_StartMenuBeginLoadsTheGameAndQuitQuits()
    {
        var play = new Play(0);
        Assert.True(EngineHost.Click("Begin"));
        play.Wait(0.1f);
        Assert.Equal("SethsScene 1", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        new Play(0);
        Assert.True(EngineHost.Click("Quit"));
        Assert.True(EngineHost.QuitRequested);
    }

    private static IEnumerable<GameObject> Climbers() => EngineHost.Live.Where(g => g.name == "Climber(Clone)");

    private static string SpriteOf(Fighter fighter) =>
        EngineHost.Live.First(g => g.name == "SpriteHolder" && g.transform.parent == fighter.transform).GetComponent<SpriteRenderer>().sprite.name;

    private static string[] StatTexts(Play play) =>
        new[] { "Kills", "MaxCombo", "TotalHits", "MountainThrows" }.Select(play.Find).Where(g => g != null).Select(g => g.GetComponent<TextMeshProUGUI>().text).ToArray();
}
