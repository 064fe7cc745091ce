// Stand-in for the game that the plug-in patches: its settings, match, windows, key bindings,
// battle keyboard and cards. Each patched method reads the Keyboard Shortcuts setting once and
// records what it did, so that a host or test can see it.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.InputSystem;

public class GameManager : MonoBehaviour
{
    public static GameManager Instance;
    /// <summary>The game's Keyboard Shortcuts setting.</summary>
    public bool ConfigKeyboardShortcuts { get; set; }
}

public class MatchManager : MonoBehaviour
{
    public static MatchManager Instance;
    public bool MatchIsOver, CardDrag, menuActive;
    public BattleMatch.BattleKeyboard Keyboard;
    public GameObject DeathScreen, AddcardSelector, DiscardSelector, EnergySelector, DeckCardsWindow, characterWindow, console;
    public bool IsMenuActive() => menuActive;
}

/// <summary>A window of the game with one open instance at a time.</summary>
public class Window<T> : MonoBehaviour where T : Window<T>
{
    public static T Instance;
    public bool active;
    public bool IsActive() => active;
}

public class KeyboardManager : Window<KeyboardManager>;
public class MadnessManager : Window<MadnessManager>;
public class SandboxManager : Window<SandboxManager>;
public class PerkTree : Window<PerkTree>;

/// <summary>The game's own key bindings; counts the presses that reach them.</summary>
public class InputController
{
    public int received;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DoKeyBinding(InputAction.CallbackContext _context) => received++;
}

public class BattleMatch
{
    public class BattleKeyboard
    {
        public readonly List<int> acted = new();
        public bool labelsShown;

        /// <summary>Acts on a number key only while the setting is on.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void KeyboardNum(int number)
        {
            if (GameManager.Instance.ConfigKeyboardShortcuts)
                acted.Add(number);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowCombatKeyboardByConfig() => labelsShown = GameManager.Instance.ConfigKeyboardShortcuts;
    }
}

public class CardItem : MonoBehaviour
{
    public string keyNumLabel;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ShowKeyNum(int number) => keyNumLabel = GameManager.Instance.ConfigKeyboardShortcuts ? number.ToString() : null;
}
