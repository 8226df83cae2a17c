using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Loads a scene as the start does and drives it by keys and frames, keeping the log.</summary>
public class Play
{
    /// <summary>
    /// Every line the engine prints while this play runs, in order. Logged matches any substring of
    /// it.
    /// </summary>
    public readonly List<string> Log = new List<string>();

    public Play(int scene)
    {
        Scenes.Register();
        // Set before Start so that messages printed while the scene starts are kept too.
        EngineHost.Output = Log.Add;
        EngineHost.Start(scene);
    }

    /// <summary>The game scene past its title and cutscene, Playing; without the spawner unless asked.</summary>
    public static Play Playing(bool spawner = false)
    {
        var play = new Play(1);
        play.Wait(5.1f);
        play.Press(KeyCode.Space);
        // Turned off before the 3.1 s wait, so a test starts with only the enemies it places
        // itself.
        play.Find<EnemySpawner>().enabled = spawner;
        play.Wait(3.1f);
        return play;
    }

    public void Wait(float seconds)
    {
        double until = EngineHost.UnscaledTime + seconds;
        // The 1e-6 margin stops one extra step when float rounding leaves the clock a hair short
        // of the target time.
        while (EngineHost.UnscaledTime + 1e-6 < until)
            EngineHost.Step();
    }

    public void Press(KeyCode key)
    {
        // The key is down for exactly one step and up for the next one, so a single press is seen
        // and then released before the method returns.
        EngineHost.SetKey(key, true);
        EngineHost.Step();
        EngineHost.SetKey(key, false);
        EngineHost.Step();
    }

    public void Hold(KeyCode key, float seconds)
    {
        EngineHost.SetKey(key, true);
        Wait(seconds);
        // No step is taken after the release, so the key-up is only seen on the next step.
        EngineHost.SetKey(key, false);
    }

    /// <summary>Presses the key every 0.08 s for that long, as a player mashing it.</summary>
    public void Mash(KeyCode key, float seconds)
    {
        // The counter moves 0.08 per press whatever time really passed. For example, 0.6 s gives 8
        // presses (t = 0 … 0.56) and 0.3 s gives 4.
        for (float t = 0; t < seconds; t += 0.08f)
        {
            Press(key);
            Wait(0.06f);
        }
    }

    /// <summary>Jumps right and kicks in the air (K, then J, holding Right).</summary>
    public void JumpRightAndKick()
    {
        EngineHost.SetKey(KeyCode.RightArrow, true);
        Press(KeyCode.K);
        Wait(0.15f);
        Press(KeyCode.J);
        EngineHost.SetKey(KeyCode.RightArrow, false);
    }

    /// <summary>Walks right into the enemy ahead, grabs it and throws it behind (J holding Left).</summary>
    public void GrabAndThrowBehind()
    {
        Hold(KeyCode.RightArrow, 0.15f);
        EngineHost.SetKey(KeyCode.LeftArrow, true);
        Press(KeyCode.J);
        Wait(0.8f);
        EngineHost.SetKey(KeyCode.LeftArrow, false);
    }

    public GameManager Manager => GameManager.instance;
    /// <summary>
    /// Null when no object is tagged Player, as after the player's death.
    /// </summary>
    public Fighter Player => GameObject.FindWithTag("Player")?.GetComponent<Fighter>();
    public T Find<T>() where T : Object => Object.FindObjectOfType<T>();
    /// <summary>
    /// Searches only EngineHost.Live and returns the first object with that name, or null.
    /// </summary>
    public GameObject Find(string name) => EngineHost.Live.FirstOrDefault(g => g.name == name);
    public bool Logged(string text) => Log.Any(l => l.Contains(text));

    /// <summary>An enemy standing that far ahead of the player, on its plane.</summary>
    public Fighter EnemyAhead(float distance = 1.2f) => Enemy(Player.transform.position.x + distance, Player.transform.position.y);

    /// <summary>An enemy from the climber's prefab, standing still unless its AI is kept.</summary>
    public Fighter Enemy(float x, float y, bool ai = false)
    {
        // Reaches private fields by name. The spawner is still found while disabled, and a renamed
        // field fails here at run time.
        Climber climber = (Climber)typeof(EnemySpawner).GetField("climber", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Find<EnemySpawner>());
        Fighter prefab = (Fighter)typeof(Climber).GetField("_enemyPrefab", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(climber);
        Fighter enemy = Object.Instantiate(prefab, new Vector3(x, y), Quaternion.identity);
        enemy.GetComponent<BasicEnemyAI>().enabled = ai;
        // One step so the new enemy is live before the caller acts on it.
        EngineHost.Step();
        return enemy;
    }
}
