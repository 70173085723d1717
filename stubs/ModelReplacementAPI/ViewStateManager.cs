// Stand-in for the ModelReplacementAPI mod, in its own assembly: the local player's view state is
// first person (2), every other's the replacement model (1).
using System.Runtime.CompilerServices;
using UnityEngine;
using GameNetcodeStuff;

namespace ModelReplacement
{
    public enum ViewState { None, ThirdPerson, FirstPerson }

    public class ViewStateManager : MonoBehaviour
    {
        public PlayerControllerB controller;

        // Never inlined, so that a patch on it reaches every caller.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ViewState GetViewState() =>
            controller == GameNetworkManager.Instance?.localPlayerController ? ViewState.FirstPerson : ViewState.ThirdPerson;
    }
}
