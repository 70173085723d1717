using System.Runtime.CompilerServices;

namespace ThirdPersonF5
{
    // Entry in Mod Menu's settings. This is a separate class with NoInlining,
    // so Plugin.Awake is not JIT-compiled against ModMenu when it isn't installed.
    internal static class MenuHooks
    {
        internal const string ModMenuGuid = "zenlebex.lethalcompany.modmenu";

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void Register()
        {
            // The setter lambda must return null when nothing changed; Plugin.Toggle also returns
            // null when there is no local player, so the menu sees no change outside a game.
            ModMenu.MenuApi.Toggle(
                "Third Person", "Third person",
                () => Plugin.Active,
                on =>
                {
                    // Skipping the equal case keeps a redundant set from flipping the state back.
                    if (on == Plugin.Active) return null;
                    return Plugin.Toggle();
                },
                notApplicable: () => Plugin.LocalPlayer == null ? "not in a game" : null,
                description: "or press F5");
        }
    }
}
