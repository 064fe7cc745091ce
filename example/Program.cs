// The host's part: loads the plug-in as BepInEx does, sets up the game as in combat, then reads
// key presses such as Digit3 or Shift+Digit2 from standard input, one a line.
using System;
using System.Linq;
using CardHotkeys;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

var host = new Host();
host.Load();
Console.WriteLine(host.ShowLabels());
for (string line; (line = Console.ReadLine()) != null;)
    Console.WriteLine(line + ": " + host.Press(line.Trim()));

/// <summary>The game in combat, with its Keyboard Shortcuts setting off.</summary>
public class Host
{
    public Plugin Plugin;
    public readonly GameManager Game = GameManager.Instance = new GameManager();
    public readonly MatchManager Match = MatchManager.Instance = new GameObject().AddComponent<MatchManager>();
    public readonly InputController Input = new();
    public readonly Keyboard Keyboard = new();
    readonly CardItem card = new GameObject().AddComponent<CardItem>();

    public Host()
    {
        Match.Keyboard = new BattleMatch.BattleKeyboard();
        Match.DeathScreen = Match.AddcardSelector = Match.DiscardSelector = Match.EnergySelector =
            Match.DeckCardsWindow = Match.characterWindow = Match.console = new GameObject();
        EventSystem.current = new GameObject().AddComponent<EventSystem>();
        KeyboardManager.Instance = null;
        MadnessManager.Instance = null;
        SandboxManager.Instance = null;
        PerkTree.Instance = null;
        Application.isFocused = true;
        Time.timeScale = 1f;
    }

    /// <summary>As BepInEx loads a plug-in: its Awake reads the config file and patches the game.</summary>
    public void Load() => Plugin = new GameObject().AddComponent<Plugin>();

    public string ShowLabels()
    {
        Match.Keyboard.ShowCombatKeyboardByConfig();
        card.ShowKeyNum(1);
        return $"combat labels shown: {Match.Keyboard.labelsShown}; card number label shown: {card.keyNumLabel != null}";
    }

    /// <summary>Advances a frame and delivers a key, with its modifiers held, as the game's input does.</summary>
    public string Press(string keys)
    {
        Time.frameCount++;
        var names = keys.Split('+');
        // Shift, Ctrl, Alt, LeftMeta or RightMeta: the keyboard's shiftKey, ctrlKey, ...
        var modifiers = names[..^1].Select(name =>
            (KeyControl)typeof(Keyboard).GetField(char.ToLower(name[0]) + name[1..] + "Key").GetValue(Keyboard)).ToList();
        modifiers.ForEach(modifier => modifier.isPressed = true);
        int acted = Match.Keyboard.acted.Count, received = Input.received;
        Deliver(Enum.Parse<Key>(names[^1]));
        modifiers.ForEach(modifier => modifier.isPressed = false);
        return Match.Keyboard.acted.Count > acted ? "battle keyboard acted on " + Match.Keyboard.acted[^1]
            : Input.received > received ? "reached the game's own binding" : "nothing";
    }

    public void Deliver(Key key, bool performed = true, bool held = true) =>
        Input.DoKeyBinding(new InputAction.CallbackContext
        {
            performed = performed,
            control = new KeyControl { keyCode = key, isPressed = held, device = Keyboard },
        });
}
