// The start: does the loader's part and the game's for the plug-in, then reads one command a line.
using System.Reflection;
using System.Runtime.CompilerServices;
using BepInEx.Bootstrap;
using GameNetcodeStuff;
using ModelReplacement;
using ModMenu;
using ThirdPersonF5;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;

public static class Game
{
    /// <summary>
    /// Start gives the round's collider mask only this bit, 1 &lt;&lt; 8 = 256, and the wall
    /// command builds its walls on it.
    /// </summary>
    public const int RoomLayer = 8;
    /// <summary>
    /// A name not in this table makes Start throw KeyNotFoundException.
    /// </summary>
    private static readonly Dictionary<string, string> Guids = new()
    {
        ["inpututils"] = "com.rune580.LethalCompanyInputUtils",
        ["modmenu"] = "zenlebex.lethalcompany.modmenu",
        ["modelreplacement"] = "meow.ModelReplacementAPI",
    };
    private static bool modelReplacement;
    /// <summary>
    /// The join command makes Local the local controller; nothing here ever does so for Remote,
    /// which stands 2 m along x.
    /// </summary>
    public static PlayerControllerB Local, Remote;

    // Installs the mods, loads the plug-in as the loader does, and sets up the round and two players.
    public static void Start(params string[] mods)
    {
        // Only the key matters: the value stays null, so a lookup by GUID finds the mod present.
        foreach (var mod in mods) Chainloader.PluginInfos[Guids[mod]] = null;
        // Sticky over calls: Start("modmenu", "modelreplacement") then Start("inpututils") still
        // gives the second start's players a ViewStateManager.
        modelReplacement |= mods.Contains("modelreplacement");
        if (modelReplacement) Assembly.Load("ModelReplacementAPI");
        // The stub runs Awake inside AddComponent, so the plug-in starts before the round, the
        // network manager and the players exist.
        new GameObject("BepInEx_Manager").AddComponent<Plugin>();
        new GameObject("StartOfRound").AddComponent<StartOfRound>().collidersAndRoomMaskAndDefault = 1 << RoomLayer;
        new GameObject("GameNetworkManager").AddComponent<GameNetworkManager>();
        Local = NewPlayer(0);
        Remote = NewPlayer(2);
    }

    /// <summary>
    /// NewPlayer(0) puts the camera 1.6 m up, at (0, 1.6, 0), the place first-person frames report.
    /// </summary>
    public static PlayerControllerB NewPlayer(float x)
    {
        var p = new GameObject("Player").AddComponent<PlayerControllerB>();
        var cam = p.gameplayCamera = new GameObject("Camera").AddComponent<Camera>();
        p.transform.localPosition = new Vector3(x, 0, 0);
        cam.transform.parent = p.transform;
        cam.transform.localPosition = new Vector3(0, 1.6f, 0);
        // Every layer but 23; Frame reports whether 23 is in.
        cam.cullingMask = ~(1 << 23);
        p.isPlayerControlled = true;
        p.quickMenuManager = p.gameObject.AddComponent<QuickMenuManager>();
        p.thisPlayerModel = p.gameObject.AddComponent<Renderer>();
        p.thisPlayerModel.shadowCastingMode = ShadowCastingMode.ShadowsOnly;
        p.thisPlayerModelArms = cam.gameObject.AddComponent<Renderer>();
        if (modelReplacement) AddViewState(p);
        return p;
    }

    // The mod's types are named only in methods that run when it is installed.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void AddViewState(PlayerControllerB p) =>
        p.gameObject.AddComponent<ViewStateManager>().controller = p;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static int ViewState(PlayerControllerB p) => (int)p.GetComponent<ViewStateManager>().GetViewState();

    // Sets a flag that the plug-in reads; false when there is none.
    public static bool Set(string flag, bool value)
    {
        object target = flag == "isMenuOpen" ? Local.quickMenuManager : Local;
        var field = target.GetType().GetField(flag);
        // An unknown name gives a null field and a non-bool field another type; both return false
        // here.
        if (field?.FieldType != typeof(bool)) return false;
        field.SetValue(target, value);
        return true;
    }

    // A wall that far behind the local player's body, on that layer.
    public static void WallBehind(float metres, int layer)
    {
        // Measured from the body, along the camera's facing, with the normal toward the player: a
        // body at the origin facing +z and metres 1 give a wall through (0, 0, -1) with normal (0,
        // 0, 1).
        var forward = Local.gameplayCamera.transform.forward;
        Physics.Walls.Add((Local.transform.position - forward * metres, forward, layer));
    }

    // Runs one frame and tells what it shows.
    public static string Frame()
    {
        // Read after LateUpdate, so this is where the camera ends the frame.
        MonoBehaviour.RunFrame();
        var cam = Local.gameplayCamera;
        var at = cam.transform.position;
        return $"camera ({at.x:0.00}, {at.y:0.00}, {at.z:0.00}), layer 23 in mask: {(cam.cullingMask & 1 << 23) != 0}" +
               $", body shadows: {Local.thisPlayerModel.shadowCastingMode}, arms: {Local.thisPlayerModelArms.enabled}" +
               (modelReplacement ? $", view states: local {ViewState(Local)}, remote {ViewState(Remote)}" : "");
    }

    public static void Main(string[] args)
    {
        Start(args);
        // Null when ModMenu gave no entry with this label.
        var menu = MenuApi.Entries.FirstOrDefault(e => e.Label == "Third person");
        for (string line; (line = Console.ReadLine()) != null;)
        {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // An empty line gives (null, 0) and so unknown command.
            switch ((words.FirstOrDefault(), words.Length))
            {
                case ("join", 1): GameNetworkManager.Instance.localPlayerController = Local; break;
                case ("leave", 1): GameNetworkManager.Instance.localPlayerController = null; break;
                case ("key", 2): Keyboard.Press(words[1]); break;
                // Silent on success; a bad bool or an unknown flag fails the guard and falls
                // through to unknown command.
                case ("set", 3) when bool.TryParse(words[2], out var value) && Set(words[1], value): break;
                case ("wall", 2) when float.TryParse(words[1], out var metres): WallBehind(metres, RoomLayer); break;
                case ("frame", 1): Console.WriteLine(Frame()); break;
                // Placed before the other menu cases so that they never touch a null entry.
                case ("menu", _) when menu == null: Console.WriteLine("ModMenu is not installed"); break;
                case ("menu", 1):
                    Console.WriteLine($"{menu.Label}: {menu.Get()}, {menu.NotApplicable() ?? "in a game"} ({menu.Description})");
                    break;
                case ("menu", 2) when words[1] == "on" || words[1] == "off":
                    // Set gives null when nothing changed, as a second Set(true) does in the
                    // tests.
                    Console.WriteLine(menu.Set(words[1] == "on") ?? "nothing changed");
                    break;
                default: Console.WriteLine("unknown command"); break;
            }
        }
    }
}
