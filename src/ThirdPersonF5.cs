/*
 * Adds a toggleable third-person camera for the local player. Awake reads the config, wires the
 * toggle key through Keys, registers the menu entry when that plugin is loaded, and, when
 * ModelReplacementAPI is found, patches its view-state choice. Awake also creates a hidden,
 * persistent host that carries the two per-frame components. Every frame while Active and CanUse
 * hold, LatePullBack moves the gameplay camera back late in the frame and saves its position and
 * culling mask into EarlyRestore's static fields. EarlyRestore.Update puts them back early in the
 * next frame, so game logic sees the real camera. The body's shadow mode and hidden arms stay
 * changed across frames and are undone only through RestoreBody.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using GameNetcodeStuff;
using HarmonyLib;
using LethalCompanyInputUtils.Api;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;

namespace ThirdPersonF5
{
    // Rebindable toggle key, used only when InputUtils is installed.
    internal class ThirdPersonInputs : LcInputActions
    {
        [InputAction("<Keyboard>/f5", Name = "Third person")]
        public InputAction Toggle { get; set; }

        /// <summary>
        /// Created when this class is first touched, which happens only through Keys.FromInputUtils
        /// after InputUtils is known to be loaded.
        /// </summary>
        internal static readonly ThirdPersonInputs Instance = new ThirdPersonInputs();
    }


    [BepInPlugin("zenlebex.lethalcompany.thirdpersonf5", "ThirdPersonF5", "0.1.0")]
    [BepInDependency("meow.ModelReplacementAPI", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("com.rune580.LethalCompanyInputUtils", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("zenlebex.lethalcompany.modmenu", BepInDependency.DependencyFlags.SoftDependency)]
    public class Plugin : BaseUnityPlugin
    {
        internal static ManualLogSource Log;
        /// <summary>
        /// LatePullBack reads these values every frame, so a changed value takes effect on the next
        /// rendered frame.
        /// </summary>
        internal static ConfigEntry<float> Distance, Height, Side;
        // Used only when InputUtils is absent.
        internal static ConfigEntry<string> ToggleKey;

        /// <summary>
        /// Flipped only by Toggle, and read by LatePullBack and GetViewStatePostfix.
        /// </summary>
        internal static bool Active;
        internal static bool InputUtilsLoaded;
        /// <summary>
        /// The postfix is patched in only when this field was found, so the postfix can use it
        /// without a null check.
        /// </summary>
        private static FieldInfo controllerField;

        private void Awake()
        {
            Log = Logger;
            Distance = Config.Bind("Camera", "Distance", 3f, "Metres behind the player's eyes.");
            Height = Config.Bind("Camera", "Height", 0.3f, "Metres above the player's eyes.");
            Side = Config.Bind("Camera", "Side", 0f, "Metres to the right (over-the-shoulder if not 0).");
            ToggleKey = Config.Bind("Keys", "Toggle key", "<Keyboard>/f5",
                "Third person on/off. Used when LethalCompany InputUtils isn't installed " +
                "(with it, rebind in Settings > Controls).");
            // This must be set before Keys.Init, which reads it to choose the key source.
            InputUtilsLoaded = Chainloader.PluginInfos.ContainsKey("com.rune580.LethalCompanyInputUtils");

            Keys.Init();
            if (Chainloader.PluginInfos.ContainsKey(MenuHooks.ModMenuGuid)) MenuHooks.Register();

            // The host survives scene loads and stays hidden. Its two components run in the order
            // set by their DefaultExecutionOrder values, not in the order they are added.
            var host = new GameObject("ThirdPersonF5");
            DontDestroyOnLoad(host);
            host.hideFlags = HideFlags.HideAndDontSave;
            host.AddComponent<EarlyRestore>();
            host.AddComponent<LatePullBack>();

            PatchModelReplacement(new Harmony("zenlebex.lethalcompany.thirdpersonf5"));
            Log.LogInfo($"ThirdPersonF5 0.1.0 loaded: press {ToggleKey.Value} for third person " +
                        $"(InputUtils {(InputUtilsLoaded ? "found" : "not found")})");
        }

        // Null unless the toggle changed something (menu setter contract).
        internal static string Toggle()
        {
            var player = LocalPlayer;
            // With no local player nothing changes, and null is returned, as the menu setter
            // expects.
            if (player == null) return null;
            Active = !Active;
            Log.LogInfo("Third person " + (Active ? "on" : "off"));
            // Turning off restores the body at once. The camera itself is put back by the next
            // EarlyRestore.Update.
            if (!Active) EarlyRestore.RestoreBody(player);
            return Active ? "third person on" : "third person off";
        }

        // ModelReplacementAPI picks a view state for each player's model. While
        // third person is active, the local player's state 2 is reported as
        // state 1 so that the replacement model is shown.
        private static void PatchModelReplacement(Harmony h)
        {
            // The lookup by name needs no compile-time reference. If the type, the method or the
            // field is missing, no patch is made.
            Type vsm = AccessTools.TypeByName("ModelReplacement.ViewStateManager");
            var getViewState = vsm == null ? null : AccessTools.Method(vsm, "GetViewState");
            controllerField = vsm == null ? null : AccessTools.Field(vsm, "controller");
            if (getViewState == null || controllerField == null)
            {
                Log.LogInfo("ModelReplacementAPI not found: vanilla bodies only");
                return;
            }
            h.Patch(
                getViewState,
                postfix: new HarmonyMethod(typeof(Plugin), nameof(GetViewStatePostfix)));
        }

        private static void GetViewStatePostfix(object __instance, ref object __result)
        {
            // __result is a boxed enum, so Convert.ToInt32 reads its numeric value. For example, a
            // local player at state 2 while Active becomes state 1 of the same enum type through
            // Enum.ToObject. Other players and other states pass through unchanged.
            if (!Active || Convert.ToInt32(__result) != 2) return;
            if (controllerField.GetValue(__instance) is PlayerControllerB player && player == LocalPlayer)
                __result = Enum.ToObject(__result.GetType(), 1);
        }

        internal static PlayerControllerB LocalPlayer =>
            GameNetworkManager.Instance != null ? GameNetworkManager.Instance.localPlayerController : null;

        /// <summary>
        /// If any check fails, LatePullBack restores the body and skips the pull-back for that
        /// frame.
        /// </summary>
        internal static bool CanUse(PlayerControllerB p) =>
            p != null
            && p.isPlayerControlled
            && !p.isPlayerDead
            && !p.inTerminalMenu
            && !p.isTypingChat
            && !p.performingEmote
            && p.gameplayCamera != null
            && (p.quickMenuManager == null || !p.quickMenuManager.isMenuOpen);
    }

    // The toggle key is InputUtils' rebindable action when InputUtils is present.
    // Otherwise it is a plain action bound from the config.
    internal static class Keys
    {
        private static InputAction _toggle;

        internal static void Init()
        {
            // If InputUtils is loaded but gives no action, the code falls back to the config-bound
            // action below.
            if (Plugin.InputUtilsLoaded)
                _toggle = FromInputUtils();
            if (_toggle == null)
            {
                // The binding path comes from the config. The default is "<Keyboard>/f5".
                _toggle = new InputActionMap("ThirdPersonF5").AddAction(
                    "ThirdPersonF5.Toggle", type: InputActionType.Button, binding: Plugin.ToggleKey.Value);
                _toggle.Enable();
            }
            _toggle.performed += _ =>
            {
                var p = Plugin.LocalPlayer;
                // Only chat and the terminal block the key here. The other CanUse checks are
                // applied per frame by LatePullBack.
                if (p != null && !p.isTypingChat && !p.inTerminalMenu) Plugin.Toggle();
            };
        }

        // The method needs the asset type, so it must only JIT
        // once InputUtils is confirmed present.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static InputAction FromInputUtils() => ThirdPersonInputs.Instance.Toggle;
    }

    // Runs after the other LateUpdates and moves the gameplay camera behind the
    // player for rendering. EarlyRestore puts it back before the next frame.
    [DefaultExecutionOrder(10000)]
    public class LatePullBack : MonoBehaviour
    {
        private const int PlayerModelLayer = 23;

        private void LateUpdate()
        {
            var player = Plugin.LocalPlayer;
            // Whenever third person is off or unusable, the body is restored every frame.
            // RestoreBody does nothing once its state is cleared.
            if (!Plugin.Active || !Plugin.CanUse(player))
            {
                if (player != null) EarlyRestore.RestoreBody(player);
                return;
            }

            var camTr = player.gameplayCamera.transform;

            // Undo any earlier pull-back first, so the eye position is the real one.
            EarlyRestore.Restore();

            // Example: with Distance 3, Height 0.3 and Side 0, eyes at (0, 1.6, 0) looking along
            // +z give a camera position of (0, 1.9, -3). The offset uses the camera's own forward
            // and right, so it tilts with the view.
            Vector3 eyes = camTr.position;
            Vector3 pos = eyes
                          - camTr.forward * Plugin.Distance.Value
                          + Vector3.up * Plugin.Height.Value
                          + camTr.right * Plugin.Side.Value;

            // Keep the camera out of walls.
            Vector3 wanted = pos - eyes;
            float wantedDist = wanted.magnitude;
            int layerMask = StartOfRound.Instance != null ? StartOfRound.Instance.collidersAndRoomMaskAndDefault : ~0;
            // The 0.001 check avoids dividing by zero when all offsets are 0. A sphere of radius
            // 0.2 is cast from the eyes toward the wanted spot. On a hit, the camera stops 0.05
            // short of it but never closer than 0.1. For example, a hit at 1.0 places it 0.95 out,
            // and a hit at 0.12 places it 0.1 out.
            if (wantedDist > 0.001f && Physics.SphereCast(
                    eyes, 0.2f, wanted / wantedDist, out var hit,
                    wantedDist, layerMask, QueryTriggerInteraction.Ignore))
                pos = eyes + wanted / wantedDist * Mathf.Max(hit.distance - 0.05f, 0.1f);

            EarlyRestore.movedCam = camTr;
            // The local position is saved, not the world position, so the restore stays relative
            // to the parent even if the player has moved.
            EarlyRestore.savedLocalPos = camTr.localPosition;
            var cam = player.gameplayCamera;
            EarlyRestore.savedMask = cam.cullingMask;

            camTr.position = pos;
            // Layer 23 is added to the mask only for this frame. Restore puts the saved mask back.
            cam.cullingMask |= 1 << PlayerModelLayer;

            // Render the body fully instead of as a shadow only.
            var model = player.thisPlayerModel;
            // The bodyShown check captures the original shadow mode once, rather than the On value
            // set on later frames.
            if (model != null && model.enabled && EarlyRestore.bodyShown == null)
            {
                EarlyRestore.bodyShown = model;
                EarlyRestore.savedShadow = model.shadowCastingMode;
                model.shadowCastingMode = ShadowCastingMode.On;
            }
            if (player.thisPlayerModelArms != null && player.thisPlayerModelArms.enabled)
            {
                player.thisPlayerModelArms.enabled = false;
                EarlyRestore.armsHidden = true;
            }
        }
    }

    // Runs before the other Updates and undoes last frame's pull-back, so
    // game logic sees the real camera.
    [DefaultExecutionOrder(-10000)]
    public class EarlyRestore : MonoBehaviour
    {
        /// <summary>
        /// This state is shared by LatePullBack, Plugin.Toggle and the two restore methods.
        /// </summary>
        internal static Transform movedCam;
        internal static Vector3 savedLocalPos;
        internal static int savedMask;
        internal static Renderer bodyShown;
        internal static ShadowCastingMode savedShadow;
        internal static bool armsHidden;

        private void Update() => Restore();

        internal static void Restore()
        {
            // Clearing movedCam below makes repeat calls do nothing. Restore is called from both
            // Update and LatePullBack.
            if (movedCam == null) return;
            movedCam.localPosition = savedLocalPos;
            var cam = movedCam.GetComponent<Camera>();
            if (cam) cam.cullingMask = savedMask;
            movedCam = null;
        }

        internal static void RestoreBody(PlayerControllerB p)
        {
            if (bodyShown != null)
            {
                bodyShown.shadowCastingMode = savedShadow;
                bodyShown = null;
            }
            // armsHidden is cleared even when the arms cannot be reached, so a later frame will
            // not try to enable them.
            if (armsHidden && p != null && p.thisPlayerModelArms != null)
                p.thisPlayerModelArms.enabled = true;
            armsHidden = false;
        }
    }
}
