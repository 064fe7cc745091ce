/*
 * Runs the plug-in through the example's Host: a test writes the config file, loads the plug-in,
 * sets one game condition and presses keys, then checks whether the battle keyboard acted, the
 * game's binding got the press, or neither. Dispose destroys the loaded plug-in after every test
 * so that its patches don't leak into the next one. Other tests call the IL rewriting helper
 * directly, or check error handling and unloading.
 */
using System;
using System.IO;
using System.Reflection.Emit;
using CardHotkeys;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// Harmony patches and the engine's statics are process-wide: one class, so the tests run one at a time.
public class PluginTests : IDisposable
{
    /// <summary>
    /// Press results when the battle keyboard did not act: Nothing means the plug-in dropped the
    /// press, Game means it was passed on to the game.
    /// </summary>
    const string Nothing = "nothing", Game = "reached the game's own binding";
    /// <summary>
    /// xUnit builds a new instance per test, so every test starts with a fresh Host, whose
    /// constructor also resets the window instances, focus and time scale.
    /// </summary>
    Host host = new();

    /// <summary>Writes the plug-in's config file, then loads it as BepInEx does.</summary>
    void Load(params string[] config)
    {
        // Written before loading because the plug-in's Awake reads it. With no lines the file is
        // empty, so Bind appends every setting with its default.
        Directory.CreateDirectory("BepInEx/config");
        File.WriteAllLines($"BepInEx/config/{Plugin.Id}.cfg", config);
        host.Load();
    }

    /// <summary>
    /// Destroying a plug-in that a test already destroyed does nothing, because Destroy only calls
    /// OnDestroy when the component was still attached.
    /// </summary>
    public void Dispose() => Object.Destroy(host.Plugin);

    [Fact]
    public void NumberKeysPlayCardsInCombatWithTheGameSettingOff()
    {
        // The game's setting stays off, as the Host leaves it. All ten digits reach the battle
        // keyboard in order and none falls through. Escape is not a number key, so it is passed
        // on.
        Load();
        foreach (var key in "Digit1 Digit2 Digit3 Digit4 Digit5 Digit6 Digit7 Digit8 Digit9 Digit0".Split())
            host.Press(key);
        Assert.Equal([1, 2, 3, 4, 5, 6, 7, 8, 9, 0], host.Match.Keyboard.acted);
        Assert.Equal(0, host.Input.received);
        Assert.Equal(Game, host.Press("Escape"));
    }

    [Theory]
    [InlineData("Enabled = false", true, true)]
    [InlineData("Enabled = true", false, true)]
    [InlineData("Enabled = true", true, false)]
    public void OutsideCombatThePluginStepsAside(string enabled, bool match, bool matchEnabled)
    {
        // Each case breaks one condition: the plug-in is disabled, there is no MatchManager
        // instance, or the match component is disabled.
        Load("[General]", enabled);
        host.Match.enabled = matchEnabled;
        if (!match)
            MatchManager.Instance = null;
        Assert.Equal(Game, host.Press("Digit1"));
        // With the plug-in out of the way, KeyboardNum obeys the game's own setting again: 2 is
        // dropped while the setting is off and 3 is kept once it is on.
        host.Match.Keyboard.KeyboardNum(2);
        host.Game.ConfigKeyboardShortcuts = true;
        host.Match.Keyboard.KeyboardNum(3);
        Assert.Equal([3], host.Match.Keyboard.acted);
    }

    [Theory]
    [InlineData("IncludeNumpad", "Numpad4", 4)]
    [InlineData("EnableTenthCard", "Digit0", 0)]
    [InlineData("IgnoreModifiedKeys", "Shift+Digit2", 2)]
    [InlineData("IgnoreModifiedKeys", "Ctrl+Digit2", 2)]
    [InlineData("IgnoreModifiedKeys", "Alt+Digit2", 2)]
    [InlineData("IgnoreModifiedKeys", "LeftMeta+Digit2", 2)]
    [InlineData("IgnoreModifiedKeys", "RightMeta+Digit2", 2)]
    public void SettingsTurnKeysOffAndOn(string setting, string keys, int number)
    {
        foreach (var on in new[] { false, true })
        {
            // Removes the previous load's patches before patching again. On the first pass Plugin
            // is still null, which Destroy ignores.
            Object.Destroy(host.Plugin);
            Load("[Controls]", $"{setting} = {on}");
            // The expectation flips for IgnoreModifiedKeys, where on means the modified key is
            // ignored. For example, IncludeNumpad = false gives Nothing for Numpad4, and true
            // gives 4.
            bool acts = on != (setting == "IgnoreModifiedKeys");
            Assert.Equal(acts ? "battle keyboard acted on " + number : Nothing, host.Press(keys));
        }
    }

    [Fact]
    public void PressesThatDoNotCountAreDropped()
    {
        Load();
        // Neither a press that is not performed nor a released key counts, and neither is passed
        // to the game.
        host.Deliver(Key.Digit1, performed: false);
        host.Deliver(Key.Digit1, held: false);
        Time.frameCount++;
        // Both Digit2 deliveries fall in one frame, and only one 2 is recorded.
        host.Deliver(Key.Digit2);
        host.Deliver(Key.Digit2);
        Assert.Equal([2], host.Match.Keyboard.acted);
        Assert.Equal(0, host.Input.received);
    }

    /// <summary>
    /// Selects an object carrying a text-field component, as when the player is typing.
    /// </summary>
    static void Select<T>() where T : Component, new() =>
        EventSystem.current.currentSelectedGameObject = new GameObject().AddComponent<T>().gameObject;

    [Fact]
    public void PausesMenusAndTextFieldsBlockNumberKeys()
    {
        Action<Host>[] guards =
        [
            _ => Application.isFocused = false, _ => Time.timeScale = 0f,
            h => h.Match.MatchIsOver = true, h => h.Match.console = null,
            h => h.Match.CardDrag = true, h => h.Match.menuActive = true,
            _ => KeyboardManager.Instance = new() { active = true },
            _ => MadnessManager.Instance = new() { active = true },
            _ => SandboxManager.Instance = new() { active = true },
            _ => PerkTree.Instance = new() { active = true },
            _ => Select<TMP_InputField>(), _ => Select<InputField>(),
        ];
        foreach (var guard in guards)
        {
            // A new Host clears whatever the previous guard set.
            Object.Destroy(host.Plugin);
            host = new Host();
            Load();
            guard(host);
            Assert.Equal(Nothing, host.Press("Digit1"));
        }
    }

    [Theory]
    [InlineData(true, "true", false, true)]
    [InlineData(true, "false", false, false)]
    [InlineData(false, "true", false, false)]
    [InlineData(false, "false", true, true)]
    public void NumberLabelsFollowHintsInCombatAndTheGameSettingOutside(bool inCombat, string hints, bool setting, bool shown)
    {
        // Labels follow ShowNumberHints while the match is enabled and the game's setting when it
        // is not. For example, out of combat with the setting on, both labels show whatever the
        // hints say.
        Load("[Display]", "ShowNumberHints = " + hints);
        host.Match.enabled = inCombat;
        host.Game.ConfigKeyboardShortcuts = setting;
        Assert.Equal($"combat labels shown: {shown}; card number label shown: {shown}", host.ShowLabels());
    }

    [Fact]
    public void SettingReadMustBeFoundExactlyOnce()
    {
        var getter = AccessTools.PropertyGetter(typeof(GameManager), nameof(GameManager.ConfigKeyboardShortcuts));
        CodeInstruction Read() => new(OpCodes.Callvirt, getter);
        // Zero reads of the getter and two reads both throw. A single read becomes a static call
        // to Plugin.NumberHintsEnabled.
        Assert.Throws<InvalidOperationException>(() => NumericGateIl.ReplaceSettingRead([new CodeInstruction(OpCodes.Ldnull)], false));
        Assert.Throws<InvalidOperationException>(() => NumericGateIl.ReplaceSettingRead([Read(), Read()], false));
        var call = Assert.Single(NumericGateIl.ReplaceSettingRead([Read()], true));
        Assert.Equal(OpCodes.Call, call.opcode);
        Assert.Equal(AccessTools.Method(typeof(Plugin), nameof(Plugin.NumberHintsEnabled)), call.operand);
    }

    [Fact]
    public void RuntimeErrorDisablesThePluginForTheSession()
    {
        var stdout = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        Load();
        // Reading the modifiers throws inside the plug-in. The press is dropped and one error line
        // is logged. The plug-in then stays off even with the key restored, so Digit2 reaches the
        // game.
        host.Keyboard.shiftKey = null;
        Assert.Equal(Nothing, host.Press("Digit1"));
        host.Keyboard.shiftKey = new();
        Assert.Equal(Game, host.Press("Digit2"));
        Console.SetOut(stdout);
        Assert.Single(log.ToString().Split('\n'), line => line.Contains("encountered an error"));
    }

    [Fact]
    public void UnloadingRemovesThePatches()
    {
        Load();
        Object.Destroy(host.Plugin);
        // Once no patches remain, presses reach the game's binding and KeyboardNum obeys the
        // game's setting again, which is off.
        Assert.False(Harmony.HasAnyPatches(Plugin.Id));
        Assert.Equal(Game, host.Press("Digit1"));
        host.Match.Keyboard.KeyboardNum(2);
        Assert.Empty(host.Match.Keyboard.acted);
    }
}
