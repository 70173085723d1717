/*
 * Drives the plug-in through the Game host and the stubs, checking frames, the config file, keys
 * and the menu entry. The static constructor writes the config before either start, so the plug-in
 * reads Side 0.5 and an F6 key, and adds an Observer that records the camera during Update. The
 * instance constructor gives each test first person, no walls and a fresh Local; Remote and both
 * plug-ins last the whole run.
 */
using ModMenu;
using ThirdPersonF5;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

// Plugin keeps static state: a start without InputUtils, with F6 as the config's key, then one with
// it, serve every test.
public class JobTests
{
    private const string Config = "BepInEx/config/zenlebex.lethalcompany.thirdpersonf5.cfg";
    private const string FirstPerson = "camera (0.00, 1.60, 0.00), layer 23 in mask: False, body shadows: ShadowsOnly, arms: True";

    static JobTests()
    {
        Directory.CreateDirectory("BepInEx/config");
        File.WriteAllText(Config, "[Camera]\nSide = 0.5\n[Keys]\nToggle key = <Keyboard>/f6\n");
        Game.Start("modmenu", "modelreplacement");
        Game.Start("inpututils");
        new GameObject("Observer").AddComponent<Observer>();
    }

    // Each test starts in first person, with a new local player and no walls.
    public JobTests()
    {
        GameNetworkManager.Instance.localPlayerController = Game.Local;
        Plugin.Active = false;
        // With Active false and the old player still local, this frame puts that player back in
        // first person before it is replaced.
        Game.Frame();
        Physics.Walls.Clear();
        GameNetworkManager.Instance.localPlayerController = Game.Local = Game.NewPlayer(0);
    }

    private static string FrameWithWallBehind(int layer)
    {
        Game.WallBehind(1, layer);
        return Game.Frame();
    }

    private class Observer : MonoBehaviour
    {
        public static (float, int) Seen;
        /// <summary>
        /// Taken in Update, so it shows the camera that the game's own code sees that frame.
        /// </summary>
        private void Update() => Seen = (Game.Local.gameplayCamera.transform.position.z, Game.Local.gameplayCamera.cullingMask);
    }

    [Fact]
    public void LoadingWritesTheFourSettingsAndTakesTheUsersValues()
    {
        var text = File.ReadAllText(Config);
        foreach (var line in new[] { "Distance = 3", "Height = 0.3", "Side = 0.5", "Toggle key = <Keyboard>/f6" })
            Assert.Contains(line, text);
        Assert.Equal(0.5f, Plugin.Side.Value);
    }

    [Fact]
    public void TheConfigKeyTurnsThirdPersonOnAndOff()
    {
        Keyboard.Press("<Keyboard>/f6");
        Assert.True(Plugin.Active);
        Keyboard.Press("<Keyboard>/f6");
        Assert.False(Plugin.Active);
    }

    [Fact]
    public void TheInputUtilsActionTurnsItOn()
    {
        Keyboard.Press("<Keyboard>/f5");
        Assert.True(Plugin.Active);
    }

    [Fact]
    public void AFramePullsTheCameraBackAndShowsTheBody()
    {
        Game.Local.gameplayCamera.transform.forward = new Vector3(1, 0, 0);
        Plugin.Toggle();
        // Forward +x makes right (0, 0, -1), so from the head at (0, 1.6, 0), Distance 3, Height
        // 0.3 and Side 0.5 give (-3, 1.9, -0.5).
        Assert.StartsWith("camera (-3.00, 1.90, -0.50), layer 23 in mask: True, body shadows: On, arms: False", Game.Frame());
    }

    [Fact]
    public void AWallInTheMaskPullsTheCameraInAndOneOutsideOnlyWithoutStartOfRound()
    {
        Plugin.Toggle();
        // A layer-9 wall 1 m behind is outside the round's mask 256 (layer 8), so the camera keeps
        // the full offset (0.5, 0.3, -3) from the head.
        Assert.StartsWith("camera (0.50, 1.90, -3.00)", FrameWithWallBehind(9));
        var round = StartOfRound.Instance;
        StartOfRound.Instance = null;
        var frame = Game.Frame();
        StartOfRound.Instance = round;
        // Without StartOfRound the layer-9 wall counts: the camera stops 0.25 m before it, at z
        // -0.75, a quarter of the offset, so x 0.125 and y 1.675.
        Assert.StartsWith("camera (0.13, 1.68, -0.75)", frame);
        Assert.StartsWith("camera (0.13, 1.68, -0.75)", FrameWithWallBehind(Game.RoomLayer));
    }

    [Fact]
    public void TheGameSeesTheRealCameraAndTurningOffRestoresTheBody()
    {
        Plugin.Toggle();
        Game.Frame();
        // Two frames, so the Observer's second Update follows a third-person LateUpdate and still
        // sees z 0 and the first-person mask.
        Game.Frame();
        Assert.Equal((0f, ~(1 << 23)), Observer.Seen);
        Plugin.Toggle();
        Assert.StartsWith(FirstPerson, Game.Frame());
    }

    [Fact]
    public void EachFailedConditionKeepsTheFrameInFirstPerson()
    {
        Plugin.Toggle();
        foreach (var flag in new[] { "isPlayerControlled", "isPlayerDead", "inTerminalMenu", "isTypingChat", "performingEmote", "isMenuOpen" })
        {
            Game.Frame();
            // The failing value: false for isPlayerControlled, true for the others.
            Game.Set(flag, flag != "isPlayerControlled");
            Assert.StartsWith(FirstPerson, Game.Frame());
            Game.Set(flag, flag == "isPlayerControlled");
        }
    }

    [Fact]
    public void TheKeyDoesNothingWhileTypingInTheTerminalOrWithoutAPlayer()
    {
        foreach (var flag in new[] { "isTypingChat", "inTerminalMenu" })
        {
            Game.Set(flag, true);
            Keyboard.Press("<Keyboard>/f6");
            Game.Set(flag, false);
            Assert.False(Plugin.Active);
        }
        GameNetworkManager.Instance.localPlayerController = null;
        Keyboard.Press("<Keyboard>/f6");
        Assert.Null(Plugin.Toggle());
    }

    [Fact]
    public void TheMenuEntryTurnsItOnAndAnswersWhatChanged()
    {
        Assert.Equal("third person on", MenuApi.Entries[0].Set(true));
        Assert.Null(MenuApi.Entries[0].Set(true));
        Assert.True(Plugin.Active);
        GameNetworkManager.Instance.localPlayerController = null;
        Assert.Equal("not in a game", MenuApi.Entries[0].NotApplicable());
    }

    [Fact]
    public void InThirdPersonTheLocalPlayersViewStateReadsOne()
    {
        // View states are local 2 and remote 1 in first person; third person turns only the local
        // one to 1.
        Assert.EndsWith("local 2, remote 1", Game.Frame());
        Plugin.Toggle();
        Assert.EndsWith("local 1, remote 1", Game.Frame());
    }
}
