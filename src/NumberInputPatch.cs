using HarmonyLib;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace CardHotkeys;

// Runs before the base game. Returning false prevents its native Combat/... bindings
// from playing a second card when this mod has already handled the keypress.
[HarmonyPatch(typeof(InputController), nameof(InputController.DoKeyBinding))]
static class NumberInputPatch
{
    static bool Prefix(InputAction.CallbackContext _context)
    {
        // Outside active combat or for non-key controls the game's own binding runs unchanged.
        if (!Plugin.ActiveInCombat || _context.control is not KeyControl key)
            return true;
        int number = NumberKeys.GetNumber(key.keyCode, out bool numpad);
        // Non-number keys pass through to the game; HandleNumber always returns false, so every
        // number key is consumed here.
        return number < 0 || Plugin.Instance.HandleNumber(_context, number, numpad);
    }
}
