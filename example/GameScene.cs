// The game's scene, built as Unity loads it: the GameObjects with the game's components, built
// inactive, the fields that the scene holds set, then activated. UI fields that the scene would
// point at its own texts, images and buttons are filled with new ones by reflection.
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Holds the objects a caller drives after Build: the inactive root to activate, the menu, the
/// jukebox, the music manager, the camera and the lyrics recorder.
/// </summary>
public class GameScene
{
    public GameObject root;
    public MainMenu mainMenu;
    public Jukebox jukebox;
    public AudioSourceManager music;
    public Camera camera;
    public LyricsSync lyricsSync;

    /// <summary>
    /// All objects are created under root while it is inactive, so no component's Awake runs before
    /// Activate. By then every field set here through Set or Fill already holds its value.
    /// discoveryPort becomes the discovery listen port, and manualControl becomes
    /// MainMenu.manualControl.
    /// </summary>
    public static GameScene Build(int discoveryPort = 47777, bool manualControl = false)
    {
        var scene = new GameScene { root = new GameObject("Escena") };
        scene.root.SetActive(false);

        scene.camera = Add<Camera>(scene.root, "Main Camera");
        var background = scene.camera.gameObject.AddComponent<BackgroundColor>();
        Set(background, "firstColor", new Color(0.8f, 0.2f, 0.4f));
        Set(background, "secondColor", new Color(0.2f, 0.4f, 0.8f));
        Set(background, "thirdColor", new Color(0.2f, 0.7f, 0.5f));
        Set(background, "fourthColor", new Color(0.9f, 0.6f, 0.1f));
        Set(background, "speed", 0.5f);

        Add<EventSystem>(scene.root, "EventSystem");
        // The AudioSource goes on first, so AudioSourceManager's RequireComponent is met and its
        // Awake finds the source.
        scene.music = Add<AudioSource>(scene.root, "Music").gameObject.AddComponent<AudioSourceManager>();
        var speech = Add<SpeechRecognitionEngine>(scene.root, "SpeechRecognitionEngine");
        Add<RemoteNetworkDiscovery>(scene.root, "RemoteNetworkDiscovery").serverBroadcastListenPort = discoveryPort;
        Fill(Add<ToastNotification>(scene.root, "ToastNotification"));

        var canvas = Add<Canvas>(scene.root, "Canvas").gameObject;

        var songsList = Add<Animator>(canvas, "SongsList");
        var templates = new GameObject("Templates");
        templates.transform.parent = songsList.transform;
        // Inactive, so the SongButton template is never shown and never wakes on its own.
        templates.SetActive(false);
        var songButton = Fill(Add<SongButton>(templates, "SongButton"));
        var scroll = Add<ScrollRect>(songsList.gameObject, "SongsScroll");
        scroll.content = new GameObject("SongsContent").transform;
        scroll.content.parent = scroll.transform;

        var jukebox = scene.jukebox = Add<Jukebox>(songsList.gameObject, "Jukebox");
        Set(jukebox, "songButtonTemplate", songButton);
        Set(jukebox, "songsListDisplay", scroll.content);
        Set(jukebox, "autoScroller", scroll.gameObject.AddComponent<ScrollRectListAutoScroll>());
        // Five plain children, "Estrella 1" to "Estrella 5", under the jukebox object.
        Set(jukebox, "difficultyStars", Enumerable.Range(1, 5).Select(i => Child(jukebox.gameObject, "Estrella " + i)).ToArray());
        jukebox.speechRecognition = speech;
        // Called after the Sets, so the fields set above are non-null and Fill leaves them alone.
        Fill(jukebox);
        // These Images exist only because Fill created them. The binder makes them
        // ISongColorBinder targets, which MainMenu colours with the song's average colour.
        Get<Image>(jukebox, "songInfoBGGradient").gameObject.AddComponent<ImageColorBinder>();
        Get<Image>(jukebox, "songInfoSeparator").gameObject.AddComponent<ImageColorBinder>();

        var menu = scene.mainMenu = Add<MainMenu>(canvas, "MainMenu");
        var lyrics = Add<Animator>(canvas, "Lyrics");
        lyrics.AddClip("Next", (0.25f, "Lyrics"));
        // MainMenu sets the Next trigger on this Animator for each new lyric line.
        Set(lyrics.gameObject.AddComponent<LyricsAnimation>(), "mainMenu", menu);
        Set(menu, "lyricsAnimator", lyrics);
        Set(menu, "songsListingMenu", songsList);
        Set(menu, "backgroundColor", background);
        // This Button exists only after Fill(jukebox), so this line must stay below it.
        Set(menu, "singInstrumentalBTN", Get<Button>(jukebox, "singInstrumentalBTN"));
        string[] tabNames = { "Canciones", "Perfiles", "Ajustes" };
        // Each tab links to its neighbours in a ring. For i = 0 (Canciones), previous is
        // tabNames[2] (Ajustes) and next is tabNames[1] (Perfiles).
        Set(menu, "sections", tabNames.Select((name, i) => Tab(canvas, name, tabNames[(i + 2) % 3], tabNames[(i + 1) % 3])).ToArray());
        // Matches MainMenu.Awake, which marks sections[0] as the current tab.
        Set(menu, "currentSection", tabNames[0]);
        menu.manualControl = manualControl;
        Fill(menu);
        scene.lyricsSync = Add<LyricsSync>(scene.root, "LyricsSync");
        Set(scene.lyricsSync, "mainMenu", menu);
        Fill(scene.lyricsSync);

        return scene;
    }

    /// <summary>Activates the scene: every Awake runs, then the frames run each Start.</summary>
    public void Activate() => root.SetActive(true);

    /// <summary>
    /// Builds a TabSection with a button on the canvas, a holder child named after the section, and
    /// a first-selection child inside the holder.
    /// </summary>
    static TabSection Tab(GameObject canvas, string name, string previous, string next)
    {
        var button = Add<Button>(canvas, "Pestaña " + name);
        // MainMenu sets CurrentTab and the Normal and Selected triggers on the button's animator,
        // so the button needs one.
        button.gameObject.AddComponent<Animator>();
        var holder = Child(canvas, "Sección " + name);
        return new TabSection { sectionName = name, tabButton = button, holder = holder, firstSelectedButton = Child(holder, name + " primer botón"), previousSection = previous, nextSection = next };
    }

    static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        // New GameObjects are active themselves but inherit the inactive state of the root above
        // them.
        child.transform.parent = parent.transform;
        return child;
    }

    static T Add<T>(GameObject parent, string name) where T : Component => Child(parent, name).AddComponent<T>();

    /// <summary>
    /// Looks up instance fields, public or not. Private fields of base classes are not found, and
    /// an absent field returns null, which makes Set or Get throw NullReferenceException.
    /// </summary>
    static FieldInfo Field(object target, string name) =>
        target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

    /// <summary>Sets or gets a field of the scene's components, public or not, as the scene holds them.</summary>
    public static void Set(object target, string field, object value) => Field(target, field).SetValue(target, value);
    public static T Get<T>(object target, string field) => (T)Field(target, field).GetValue(target);

    /// <summary>
    /// Gives each serialized field left empty what the scene would hold: a new child with the
    /// component, a hidden child GameObject, an empty list or event, a new serializable object.
    /// </summary>
    static T Fill<T>(T component) where T : Component
    {
        // Only fields declared on the component's own type are filled, and only public or
        // [SerializeField] ones; inherited fields are left as they are.
        var fields = component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
            .Where(f => f.IsPublic || f.IsDefined(typeof(SerializeField)));
        // Only null fields are filled. Value types are never null, and fields already set through
        // Set are kept.
        foreach (var field in fields.Where(f => f.GetValue(component) == null))
        {
            var type = field.FieldType;
            // A child name looks like "Jukebox.songInfoSeparator", so each created object can be
            // traced to its field.
            string name = component.name + "." + field.Name;
            // A component type from the engine's own assembly, or any UIBehaviour such as Image or
            // Button, gets a new child carrying it, added through a generic AddComponent call made
            // by reflection. Other component types stay null.
            if (typeof(Component).IsAssignableFrom(type) && (type.Assembly == typeof(Component).Assembly || typeof(UIBehaviour).IsAssignableFrom(type)))
                field.SetValue(component, typeof(GameObject).GetMethod("AddComponent").MakeGenericMethod(type).Invoke(Child(component.gameObject, name), null));
            else if (type == typeof(GameObject))
            {
                var hidden = Child(component.gameObject, name);
                // Inactive, so objects such as menus and warnings start hidden.
                hidden.SetActive(false);
                field.SetValue(component, hidden);
            }
            else if (type.IsArray)
                field.SetValue(component, Array.CreateInstance(type.GetElementType(), 0));
            else if (type == typeof(string))
                field.SetValue(component, string.Empty);
            else if (typeof(IList).IsAssignableFrom(type) || type == typeof(UnityEvent) || type.IsDefined(typeof(SerializableAttribute)))
                field.SetValue(component, Activator.CreateInstance(type));
        }
        // Returns the same component, so a call can be chained or assigned in place.
        return component;
    }
}
