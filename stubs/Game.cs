// Stand-in for the game's classes and fields that the plug-in reads.
using GameNetcodeStuff;
using UnityEngine;

namespace GameNetcodeStuff
{
    /// <summary>
    /// A plain MonoBehaviour here; in the game it derives from NetworkBehaviour.
    /// </summary>
    public class PlayerControllerB : MonoBehaviour
    {
        public bool isPlayerControlled, isPlayerDead, inTerminalMenu, isTypingChat, performingEmote;
        public Camera gameplayCamera;
        public QuickMenuManager quickMenuManager;
        public Renderer thisPlayerModel, thisPlayerModelArms;
    }
}

public class QuickMenuManager : MonoBehaviour
{
    public bool isMenuOpen;
}

public class GameNetworkManager : MonoBehaviour
{
    public static GameNetworkManager Instance;
    public PlayerControllerB localPlayerController;

    private void Awake() => Instance = this;
}

public class StartOfRound : MonoBehaviour
{
    public static StartOfRound Instance;
    public int collidersAndRoomMaskAndDefault;

    private void Awake() => Instance = this;
}
