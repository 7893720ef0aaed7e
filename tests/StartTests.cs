/*
 * Checks the program's startup as a whole by running its entry point with scripted standard input
 * and reading back everything it printed. The three runs in the test share the temporary data and
 * home folders, so the library chosen in one run is still known in the next.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class StartTests
{
    /// <summary>Runs the start as `dotnet run --project example` does, with these lines as standard input.</summary>
    static string RunStart(params string[] lines)
    {
        Engine.Reset();
        var output = new StringWriter();
        // The trailing newline lets the last command be read as a complete line.
        Console.SetIn(new StringReader(string.Join("\n", lines) + "\n"));
        Console.SetOut(output);
        try
        {
            typeof(GameScene).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });
        }
        finally
        {
            Engine.printScreen = false;
            // Console output goes back to the real standard output, so later tests do not write
            // into this run's captured text.
            Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
        }
        return output.ToString();
    }

    [Fact]
    public void TheStartAsksForTheFolderOnceAndPassesTheInputOnUntilTheGameQuits()
    {
        string library = Harness.TempFolder();
        Harness.AddSong(library, "Uno", Harness.Data("Uno", "Ana"));
        Harness.AddSong(library, "Dos", Harness.Data("Dos", "Beto"));
        // Fresh data and home folders keep settings saved by other tests out of this run.
        Application.persistentDataPath = Harness.TempFolder();
        Environment.SetEnvironmentVariable("HOME", Harness.TempFolder());
        Environment.SetEnvironmentVariable("DISCOVERY_PORT", Harness.port.ToString());

        // An empty folder answer cancels the folder prompt, yet the game still reaches the menu
        // and quits without throwing.
        string cancelled = RunStart("", "wait 2", "MainMenu.QuitApp", "wait 3");
        Assert.DoesNotContain("Exception", cancelled);
        // Output ending with the quit fade shows that the lines after MainMenu.QuitApp were never
        // run.
        Assert.EndsWith("SongsList > FadeOut" + Environment.NewLine, cancelled);

        string first = RunStart(library, "wait 2", "MainMenu.StartGame", "Jukebox.SearchSong dos", "Nada.Hacer",
            "MainMenu.QuitApp", "wait 3", "MainMenu.StartKaraoke false", "wait 1");
        Assert.Contains("Selecciona un lugar para guardar y cargar canciones", first);
        Assert.Contains("Jukebox.songsCountDisplay: 2 canciones", first);
        Assert.Contains("SongButton hidden", first);
        // An unknown command is reported and the run goes on.
        Assert.Contains("No se encontró Nada.Hacer", first);
        Assert.EndsWith("SongsList > FadeOut" + Environment.NewLine, first);

        // No folder line is given here, and the two songs still load.
        string second = RunStart("wait 2", "MainMenu.QuitApp", "wait 3");
        Assert.DoesNotContain("Selecciona", second);
        Assert.Contains("Jukebox.songsCountDisplay: 2 canciones", second);
    }
}
