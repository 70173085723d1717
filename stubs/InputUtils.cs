// Stand-in for the InputUtils mod: makes, binds and enables an action for each [InputAction].
using System.Reflection;
using UnityEngine.InputSystem;

namespace LethalCompanyInputUtils.Api
{
    public class InputActionAttribute : Attribute
    {
        public readonly string KbmPath;
        public string Name;

        public InputActionAttribute(string kbmPath) => KbmPath = kbmPath;
    }

    public abstract class LcInputActions
    {
        protected LcInputActions()
        {
            var map = new InputActionMap(GetType().Name);
            foreach (var property in GetType().GetProperties())
                if (property.GetCustomAttribute<InputActionAttribute>() is InputActionAttribute attribute)
                {
                    // Bound as given; InputUtils also lets players rebind the key in the game's
                    // controls menu.
                    var action = map.AddAction(attribute.Name, InputActionType.Button, attribute.KbmPath);
                    property.SetValue(this, action);
                    action.Enable();
                }
        }
    }
}
