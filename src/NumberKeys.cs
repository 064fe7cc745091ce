/*
 * Maps a key to the digit it types and reports whether it came from the numpad; keys other than
 * 0-9 give -1.
 */
using UnityEngine.InputSystem;

namespace CardHotkeys;

public static class NumberKeys
{
    public static int GetNumber(Key key, out bool numpad)
    {
        numpad = key >= Key.Numpad0 && key <= Key.Numpad9;
        if (numpad)
            return key - Key.Numpad0;
        if (key >= Key.Digit1 && key <= Key.Digit9)
            return key - Key.Digit1 + 1;
        return key == Key.Digit0 ? 0 : -1;
    }
}
