using ThirdPersonF5;
using Xunit;

public class JobTests
{
    private const string Config = "BepInEx/config/zenlebex.lethalcompany.thirdpersonf5.cfg";

    static JobTests()
    {
        Directory.CreateDirectory("BepInEx/config");
        File.WriteAllText(Config, "[Camera]\nSide = 0.5\n[Keys]\nToggle key = <Keyboard>/f6\n");
        Game.Start("modmenu", "modelreplacement");
    }

    [Fact]
    public void LoadingWritesTheFourSettingsAndTakesTheUsersValues()
    {
        var text = File.ReadAllText(Config);
        foreach (var line in new[] { "Distance = 3", "Height = 0.3", "Side = 0.5", "Toggle key = <Keyboard>/f6" })
            Assert.Contains(line, text);
        Assert.Equal(0.5f, Plugin.Side.Value);
    }
}
