// Stand-in for Unity's Input System: actions bound to a key, and a keyboard that presses it.

namespace UnityEngine.InputSystem
{
    public enum InputActionType { Button }

    public class InputActionMap
    {
        public InputActionMap(string name) { }

        /// <summary>
        /// Name and type are dropped and the map keeps nothing; Unity stores both in the map.
        /// </summary>
        public InputAction AddAction(string name, InputActionType type, string binding) =>
            new InputAction { binding = binding };
    }

    public class InputAction
    {
        internal static readonly List<InputAction> enabled = new();
        internal string binding;

        public struct CallbackContext { }

        public event Action<CallbackContext> performed;

        public void Enable() => enabled.Add(this);

        internal void Perform() => performed?.Invoke(new CallbackContext());
    }

    public static class Keyboard
    {
        public static void Press(string path)
        {
            foreach (var action in InputAction.enabled)
                if (action.binding == path) action.Perform();
        }
    }
}
