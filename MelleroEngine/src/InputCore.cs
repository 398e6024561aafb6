using System;
using System.Collections.Generic;

namespace Mellero.Engine
{
    /// <summary>
    /// The keyboard bindings kept in the system data: KEYBOARD holds the buttons while walking,
    /// SYSTEM those in menus; an action is the bit number of its Input.KeyStates button.
    /// </summary>
    public static class InputCore
    {
        static InputBindings.Category categoryOf(Input.GameState gameState)
        {
            return gameState == Input.GameState.WALK ? InputBindings.Category.KEYBOARD : InputBindings.Category.SYSTEM;
        }

        // Adds the default keys to the system data's bindings.
        public static void LoadSystemInputBindings(GameMain gameMain)
        {
            var bindings = gameMain.data.system.inputBindings;
            foreach (var bp in Input.DefaultBindings())
            {
                for (int bit = 0; bit < 32; bit++)
                {
                    if (((int)bp.Action & (1 << bit)) != 0)
                        bindings.AddInputName(categoryOf(bp.GameState), InputBindings.Device.Key, bit, bp.Key.ToString());
                }
            }
        }

        // The keyboard bindings as Input reads them; names that are no key are left out.
        public static List<BindProperty> GetBindProperties(InputBindings bindings)
        {
            var result = new List<BindProperty>();
            foreach (Input.GameState gameState in Enum.GetValues(typeof(Input.GameState)))
            {
                for (int bit = 0; bit < 32; bit++)
                {
                    string name;
                    for (int slot = 0; (name = bindings.GetInputName(categoryOf(gameState), InputBindings.Device.Key, bit, slot)) != null; slot++)
                    {
                        if (Enum.TryParse(name, out BindPropertyGenerator.KeyCode key))
                            result.Add(new BindProperty(key, (Input.KeyStates)(1 << bit), gameState));
                    }
                }
            }
            return result;
        }
    }
}
