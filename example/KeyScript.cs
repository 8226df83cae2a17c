/*
 * Drives the game without a window from a text script of timed commands, printing what the screen
 * shows. Run parses and sorts every command first, then starts the engine on the given scene with
 * its output routed to print. It steps frames until each command's time is reached and applies the
 * command to the shared engine state. A quit request or an end command stops the loop early, and a
 * final Dump always follows.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Plays a key script on the scenes, one command a line: "T down KEY", "T up KEY", "T press KEY",
/// "T click NAME", "T dump", "T end"; T in unscaled seconds since the start, '#' starts a comment.
/// </summary>
public static class KeyScript
{
    public static void Run(IEnumerable<string> lines, int scene, Action<string> print)
    {
        // Text after '#' is dropped and blank lines are skipped. Splitting into at most three
        // parts keeps spaces inside the argument, so "1.5 click Play Again" gives time 1.5, verb
        // click and arg "Play Again". OrderBy is stable, so commands with equal times keep their
        // file order. A bad time throws FormatException, and a line with a time but no verb throws
        // IndexOutOfRangeException.
        var commands = lines.Select(l => l.Split('#')[0].Trim()).Where(l => l.Length > 0)
            .Select(l => l.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries))
            .Select(p => (time: double.Parse(p[0], CultureInfo.InvariantCulture), verb: p[1], arg: p.Length > 2 ? p[2] : ""))
            .OrderBy(c => c.time).ToList();
        // Keys from press wait here until the next Step has run with them held, so GetKeyDown sees
        // them on exactly one frame.
        var release = new List<KeyCode>();
        Scenes.Register();
        EngineHost.Output = print;
        EngineHost.Start(scene);
        foreach (var (time, verb, arg) in commands)
        {
            // The 1e-6 slack absorbs float drift in the summed 0.02 s steps. A command at 0.05
            // runs after the third frame, at 0.06, the first boundary not earlier than it.
            while (EngineHost.UnscaledTime + 1e-6 < time && !EngineHost.QuitRequested)
            {
                EngineHost.Step();
                release.ForEach(k => EngineHost.SetKey(k, false));
                release.Clear();
            }
            if (EngineHost.QuitRequested || verb == "end")
                break;
            switch (verb)
            {
                // Enum.Parse throws ArgumentException for a name that is not a KeyCode member, and
                // it matches names case-sensitively.
                case "down": EngineHost.SetKey(Enum.Parse<KeyCode>(arg), true); break;
                case "up": EngineHost.SetKey(Enum.Parse<KeyCode>(arg), false); break;
                case "press": EngineHost.SetKey(Enum.Parse<KeyCode>(arg), true); release.Add(Enum.Parse<KeyCode>(arg)); break;
                case "click": if (!EngineHost.Click(arg)) print($"[{EngineHost.UnscaledTime:0.00}] no active button {arg}"); break;
                case "dump": Dump(print); break;
                default: throw new FormatException($"unknown command '{verb}'");
            }
        }
        if (EngineHost.QuitRequested)
            print($"[{EngineHost.UnscaledTime:0.00}] Application.Quit: the game ends");
        Dump(print);
    }

    /// <summary>Prints what the screen shows: each active sprite, image and text, and each fighter.</summary>
    public static void Dump(Action<string> print)
    {
        print($"--- screen at {EngineHost.UnscaledTime:0.00} s, scene {EngineHost.SceneName(EngineHost.ActiveScene)}, time scale {UnityEngine.Time.timeScale}");
        foreach (GameObject go in EngineHost.Live)
        {
            string at = $"{go.name} {(Vector2)go.transform.position}";
            foreach (Component c in go.GetComponents<Component>())
            {
                // Only Behaviours are filtered by enabled; any other component is listed whatever
                // its own state.
                if (c is Behaviour b && !b.enabled)
                    continue;
                switch (c)
                {
                    case SpriteRenderer r: print($"sprite {at} {r.sprite?.name}{(r.sortingOrder != 0 ? " order " + r.sortingOrder : "")}"); break;
                    case Image i: print($"image {at} {i.sprite?.name} {i.rectTransform.sizeDelta.x:0.##}x{i.rectTransform.sizeDelta.y:0.##} rotation {i.transform.localEulerAngles.z:0.##}"); break;
                    case TMP_Text t: print($"text {at} \"{t.text}\""); break;
                    case HealthModule h: print($"fighter {at} health {h.CurrentHealth}"); break;
                    case Camera camera: print($"camera {at} size {camera.orthographicSize:0.##}"); break;
                    case CinemachineCamera camera: print($"camera {at} size {camera.Lens.OrthographicSize:0.##} rotation {camera.transform.localEulerAngles.z:0.##}"); break;
                    case CinemachineMixingCamera mixer: print($"mixer {at} weights {mixer.Weight0:0.##} {mixer.Weight1:0.##}"); break;
                    case FighterStateMachine f: print($"fighter {at} state {f.CurrentState?.GetType().Name}"); break;
                }
            }
        }
    }
}
