// The start: builds the game's scene, runs its first frames, then passes on the player's input
// from standard input, a line each (see README.md).
using System;
using System.IO;
using System.Linq;
using UnityEngine;

Engine.printScreen = true;
Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Music"));

var scene = GameScene.Build(int.TryParse(Environment.GetEnvironmentVariable("DISCOVERY_PORT"), out int port) ? port : 47777, args.Contains("--manual"));
scene.Activate();
Engine.Run(0.1f);

string line;
while (!Engine.quit && (line = Console.ReadLine()) != null)
{
    line = line.Trim();
    string[] parts = line.Split(' ', 2);
    string argument = parts.Length > 1 ? parts[1] : null;

    // Game time passes as real time does, so that work on other threads keeps pace with it.
    if (parts[0] == "wait")
        Engine.Run(float.Parse(argument, System.Globalization.CultureInfo.InvariantCulture), realTime: true);
    else if (parts[0] == "key")
        Engine.PressKey(Enum.Parse<KeyCode>(argument));
    else if (parts[0] == "say")
        Engine.Say(argument);
    else if (parts[0].Contains('.'))
    {
        string[] call = parts[0].Split('.');
        var target = UnityEngine.Object.FindObjectsOfType<MonoBehaviour>(true).FirstOrDefault(c => c.GetType().Name == call[0]);
        var method = target?.GetType().GetMethods().FirstOrDefault(m => m.Name == call[1] && m.GetParameters().Length == (argument == null ? 0 : 1));
        if (method == null)
            Console.WriteLine("No se encontró " + parts[0]);
        else
        {
            try
            {
                method.Invoke(target, argument == null ? null : new[] { Convert.ChangeType(argument, method.GetParameters()[0].ParameterType, System.Globalization.CultureInfo.InvariantCulture) });
            }
            catch (Exception e)
            {
                Console.WriteLine("[Exception] " + (e.InnerException ?? e));
            }
        }
    }
    else if (line.Length > 0)
        Console.WriteLine("No se entiende: " + line);

    Engine.Frame(Engine.Step);
}
