/*
 * Tests small game components one at a time. Each test calls Engine.Reset, builds GameObjects by
 * hand and fills their serialized fields by name with Set. It then moves simulated time forward
 * with Engine.Run or Engine.Frame and compares what the component shows or logs. The logs list
 * from Harness is shared by every test, so tests that check it clear it first.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;
using static GameScene;
using static Harness;

/// <summary>Small components and helpers, each built alone.</summary>
public class ComponentTests
{
    /// <summary>
    /// StringInList looks this method up by its name in Helpers, so it must stay public and static
    /// and keep the name "Names".
    /// </summary>
    public static string[] Names() => new[] { "x", "y" };

    /// <summary>
    /// The absolute differences of all four channels are summed, so the 0.05 tolerance covers the
    /// whole colour, not each channel.
    /// </summary>
    static void Near(Color want, Color got) =>
        Assert.True(new[] { want.r - got.r, want.g - got.g, want.b - got.b, want.a - got.a }.Sum(Math.Abs) < 0.05f, $"{want} != {got}");

    /// <summary>
    /// With speed 0.5 the test expects each 2-second run to land on the next colour of the
    /// four-colour cycle. Six runs pass red, green, blue, white and red, and end on green.
    /// </summary>
    [Fact]
    public void BackgroundCyclesColoursUntilFixed()
    {
        Engine.Reset();
        var camera = new GameObject("c").AddComponent<Camera>();
        var bg = camera.gameObject.AddComponent<BackgroundColor>();
        Color red = new Color(1, 0, 0), green = new Color(0, 1, 0), blue = new Color(0, 0, 1);
        Set(bg, "firstColor", red);
        Set(bg, "secondColor", green);
        Set(bg, "thirdColor", blue);
        Set(bg, "fourthColor", Color.white);
        Set(bg, "speed", 0.5f);
        void Shows(float seconds, Color color) { Engine.Run(seconds); Near(color, camera.backgroundColor); }

        foreach (var color in new[] { red, green, blue, Color.white, red, green })
            Shows(2, color);
        // The fixed colour is expected to be halfway there after 0.5 s, so the fade from green to
        // black takes about 1 s and is complete well within the next 2.5 s.
        bg.SetFixedColor(Color.black);
        Shows(0.5f, Color.Lerp(green, Color.black, 0.5f));
        Shows(2.5f, Color.black);
        // Going back to random colours is expected to fade from black to the first colour, red,
        // reaching the halfway point after 1 s.
        bg.SetRandomColors();
        Shows(1, Color.Lerp(Color.black, red, 0.5f));
    }

    [Fact]
    public void CutsceneVolumeFollowsSettings()
    {
        Engine.Reset();
        var video = new GameObject("v").AddComponent<VideoPlayer>();
        var binder = video.gameObject.AddComponent<CinematicVolumeBinder>();
        // _getComp is called by hand because the VideoPlayer is added in the same step, before any
        // frame has run.
        binder._getComp();
        var settings = SettingsManager.gameSettings;
        float saved = settings.cutscenesVolume;
        settings.cutscenesVolume = 0.3f;
        // The volume is read after one frame, so the binder applies the setting during a frame.
        // SetVolumeFromSettingsManager then applies the new value at once.
        Engine.Frame(Engine.Step);
        float atStart = video.GetDirectAudioVolume(0);
        settings.cutscenesVolume = 0.6f;
        binder.SetVolumeFromSettingsManager();
        // SettingsManager.gameSettings is static and shared, so the old value is restored before
        // the assert; a failing assert would otherwise leave 0.6 behind for later tests.
        settings.cutscenesVolume = saved;
        Assert.Equal((0.3f, 0.6f), (atStart, video.GetDirectAudioVolume(0)));
    }

    [Fact]
    public void LoadingShowsOneRandomNoteAtATime()
    {
        Engine.Reset();
        // Seed 7 fixes which notes the animation picks, so the run is the same each time.
        UnityEngine.Random.InitState(7);
        var root = new GameObject("l");
        // The root and its notes stay inactive until all fields are set, so none of their start-up
        // code runs with empty references.
        root.SetActive(false);
        root.AddComponent<Animator>().AddClip(null, (0.25f, "Free"));
        var loading = root.AddComponent<LoadingAnimation>();
        var notes = new LoadingMusicalNotes[3];
        for (int i = 0; i < 3; i++)
        {
            var note = new GameObject("abc"[i].ToString());
            note.SetActive(false);
            note.transform.parent = root.transform;
            note.AddComponent<Animator>().AddClip(null, (0.5f, "DisableNote"));
            Set(notes[i] = note.AddComponent<LoadingMusicalNotes>(), "loadingAnimation", loading);
        }
        Set(loading, "notes", notes);
        string Shown() => string.Concat(notes.Where(n => n.isActiveAndEnabled).Select(n => n.name));

        root.SetActive(true);
        // The "Free" clip lasts 0.25 s. At 0.2 s the animation is expected to be occupied but
        // showing no note, and by 0.3 s notes may start.
        Engine.Run(0.2f);
        Assert.True(loading.isOccupied && Shown() == "");
        Engine.Run(0.1f);

        string seen = "";
        // Over 320 frames, exactly one note must be active while the animation is occupied, and
        // none otherwise. Each note that appears after an empty frame is added to seen. At least
        // eight appearances are required, and not all of the same note.
        for (int i = 0; i < 320; i++)
        {
            string before = Shown();
            Engine.Frame(Engine.Step);
            Assert.Equal(loading.isOccupied ? 1 : 0, Shown().Length);
            seen += before == "" ? Shown() : "";
        }
        Assert.True(seen.Length >= 8 && seen.Distinct().Count() > 1);

        // After the loader is disabled, each note's 0.5-s "DisableNote" clip has time to finish
        // within 1 s, so no note is left showing.
        loading.enabled = false;
        Engine.Run(1);
        Assert.Equal("", Shown());
    }

    [Fact]
    public void ConsoleMessageHidesTheCountOfOne()
    {
        Engine.Reset();
        var console = new GameObject("c").AddComponent<ZalvoriaConsoleMessage>();
        var text = console.messageDisplay = new GameObject("m").AddComponent<Text>();
        var number = console.messageCountDisplay = new GameObject("n").AddComponent<Text>();

        // A count of 1 hides the count text, while 0 and 2 show it; the number is written in every
        // case.
        foreach (int count in new[] { 1, 0, 1, 2 })
        {
            console.SetMessage("m" + count, count);
            Assert.Equal(("m" + count, count.ToString(), count != 1), (text.text, number.text, number.gameObject.activeSelf));
        }
    }

    [Fact]
    public void DesitionsTesterLogsAtEachLevel()
    {
        Engine.Reset();
        logs.Clear();
        var tester = new GameObject("t").AddComponent<DesitionsTester>();
        tester.Option1Void();
        tester.Option2Void();
        tester.Option3Void();
        Assert.Equal(new[] { ("I AM OPTION 1", LogType.Log), ("I AM OPTION 2", LogType.Warning), ("I AM OPTION 3", LogType.Error) }, logs);
    }

    [Fact]
    public void Helpers()
    {
        Assert.True(DeviceSpaceHelper.GetTotalFreeSpace(TempFolder()) > 0);

        // The bool picks case-sensitive matching: true needs exact case, false ignores it. A null
        // string gives false either way.
        Assert.True("Hola".Contains("oL", false) && "Hola".Contains("ol", true) && !"Hola".Contains("oL", true));
        Assert.False(((string)null).Contains("a", false) || ((string)null).Contains("a", true));

        Assert.Equal(new[] { "a", "b" }, new StringInList("a", "b").List);
        Assert.Equal(Names(), new StringInList(typeof(ComponentTests), "Names").List);
        logs.Clear();
        // An unknown method name gives a null list and an error log, not an exception.
        Assert.Null(new StringInList(typeof(ComponentTests), "Nada").List);
        Assert.Contains(("NO SUCH METHOD Nada FOR ComponentTests", LogType.Error), logs);

        var go = new GameObject("m");
        // The object is made inactive before MainMenu is added, so only its helper methods run and
        // none of the menu's start-up code.
        go.SetActive(false);
        var menu = go.AddComponent<MainMenu>();
        Assert.Equal("AC DC", menu.RemoveInvalidChars("AC/ DC"));
        var cover = new Texture2D(2, 2);
        cover.LoadImage(File.ReadAllBytes(AppContext.BaseDirectory + "data/cover.jpg"));
        // The cover fixture's average colour is about (200, 40, 80). The second argument comes
        // back as the alpha.
        Near(new Color(200 / 255f, 40 / 255f, 80 / 255f, 0.5f), menu.AverageColorFromTexture(cover, 0.5f));
    }
}
