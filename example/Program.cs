using System;
using System.IO;
using UnityEngine;

// The start: dotnet run --project example -- KEYS [SCENE]
// Builds the scenes in code, loads SCENE (a build index or name, default 0) and plays the key script KEYS.
if (args.Length < 1)
{
    Console.Error.WriteLine("usage: dotnet run --project example -- KEYS [SCENE]");
    return 1;
}
Scenes.Register();
int scene = args.Length > 1 ? (int.TryParse(args[1], out int index) ? index : EngineHost.SceneIndex(args[1])) : 0;
KeyScript.Run(File.ReadAllLines(args[0]), scene, Console.WriteLine);
return 0;

