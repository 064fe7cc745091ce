/*
 * A BepInEx plugin that binds its settings, applies every Harmony patch in its assembly and turns
 * a combat number keypress into a call to the game's KeyboardNum. The input prefix sends presses
 * here only while ActiveInCombat holds. HandleNumber filters out unwanted presses and always
 * returns false, so the game's own binding is skipped once the prefix reaches it. A patching or
 * runtime error clears operational, which turns ActiveInCombat off and hands the number logic back
 * to the game's setting.
 */
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.UI;

namespace CardHotkeys;

[BepInPlugin(Id, "Card Hotkeys", Version)]
[BepInProcess("AcrossTheObelisk.exe")]
public sealed class Plugin : BaseUnityPlugin
{
    public const string Id = "lormelor.acrosstheobelisk.cardhotkeys";
    public const string Version = "1.0.0";

    internal static Plugin Instance;
    /// <summary>
    /// This is true only when there is a loaded instance, patching succeeded, Enabled is on and the
    /// match manager is alive and enabled. Both the input prefix and the gate methods depend on it.
    /// </summary>
    internal static bool ActiveInCombat => Instance != null && Instance.operational &&
        Instance.enableMod.Value && MatchManager.Instance != null &&
        MatchManager.Instance.isActiveAndEnabled;
    Harmony harmony;
    bool operational;
    /// <summary>
    /// Holds the frame of the last forwarded press. int.MinValue matches no real frame, so the
    /// first press always passes.
    /// </summary>
    int lastHandledFrame = int.MinValue;
    ConfigEntry<bool> enableMod, includeNumpad, tenthCard, showHints, ignoreModifiers;

    void Awake()
    {
        Instance = this;
        enableMod = Config.Bind("General", "Enabled", true,
            "Enable number hotkeys during combat, independently of the game's Keyboard Shortcuts setting.");
        includeNumpad = Config.Bind("Controls", "IncludeNumpad", true,
            "Also accept numpad 1-9 (and numpad 0 if enabled below).");
        tenthCard = Config.Bind("Controls", "EnableTenthCard", true,
            "Use 0 for the tenth card. Also allows 0 in the game's card and energy selectors.");
        ignoreModifiers = Config.Bind("Controls", "IgnoreModifiedKeys", true,
            "Ignore number keys held with Shift, Ctrl, Alt, or Windows/Command.");
        showHints = Config.Bind("Display", "ShowNumberHints", true,
            "Show the game's number labels even when its Keyboard Shortcuts setting is off.");
        harmony = new Harmony(Id);
        try
        {
            harmony.PatchAll(typeof(Plugin).Assembly);
            operational = true;
            Logger.LogInfo("Card Hotkeys " + Version + " loaded. 1-9: card, then numbered target; 0: tenth card; Esc: cancel.");
        }
        catch (System.Exception exception)
        {
            operational = false;
            // Removes any patches applied before the failure, so the game never runs with only
            // part of the patch set.
            harmony.UnpatchAll(Id);
            Logger.LogError("Card Hotkeys could not patch this game version and is disabled. " + exception);
        }
    }

    internal bool HandleNumber(InputAction.CallbackContext context, int number, bool numpad)
    {
        try
        {
            // Only a performed press of a key that is still held counts, so release callbacks
            // never play a card.
            if (!context.performed || context.control is not KeyControl pressedKey || !pressedKey.isPressed)
                return false;
            // Numpad 0 needs both settings, because it gives number 0 with numpad true.
            if ((numpad && !includeNumpad.Value) || (number == 0 && !tenthCard.Value)) return false;
            // Ignores devices other than the keyboard, an unfocused window and a paused game,
            // where the time scale is zero.
            if (context.control.device is not Keyboard keyboard || !Application.isFocused || Time.timeScale <= 0f) return false;
            if (ignoreModifiers.Value && (keyboard.shiftKey.isPressed || keyboard.ctrlKey.isPressed ||
                keyboard.altKey.isPressed || keyboard.leftMetaKey.isPressed || keyboard.rightMetaKey.isPressed)) return false;
            var match = MatchManager.Instance;
            // A missing combat UI object, an active card drag, an open menu or overlay, or a
            // focused text field means the key belongs to something else.
            if (match == null || match.MatchIsOver || match.Keyboard == null || match.DeathScreen == null ||
                match.AddcardSelector == null || match.DiscardSelector == null || match.EnergySelector == null ||
                match.DeckCardsWindow == null || match.characterWindow == null || match.console == null ||
                match.CardDrag || match.IsMenuActive() || (KeyboardManager.Instance != null && KeyboardManager.Instance.IsActive()) ||
                (MadnessManager.Instance != null && MadnessManager.Instance.IsActive()) || (SandboxManager.Instance != null && SandboxManager.Instance.IsActive()) ||
                (PerkTree.Instance != null && PerkTree.Instance.IsActive()) || TextFieldSelected()) return false;
            // Forwards at most one press per frame. For example, if Digit1 and Numpad1 both fire
            // in frame 500, only the first reaches KeyboardNum.
            if (lastHandledFrame == Time.frameCount) return false;
            lastHandledFrame = Time.frameCount;
            match.Keyboard.KeyboardNum(number);
        }
        catch (System.Exception exception)
        {
            // With operational cleared, ActiveInCombat becomes false, so later presses and gate
            // checks fall back to the game's own setting.
            operational = false;
            Logger.LogError("Card Hotkeys encountered an error and has disabled itself for this session. " + exception);
        }
        // Returning false makes the prefix skip the game's DoKeyBinding whether the press was
        // forwarded, filtered out or failed.
        return false;
    }

    static bool TextFieldSelected()
    {
        // Looks on the selected object and its parents for either a TextMeshPro or a legacy UI
        // input field.
        var selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
        return selected != null && (selected.GetComponentInParent<TMP_InputField>() != null ||
            selected.GetComponentInParent<InputField>() != null);
    }

    /// <summary>
    /// The rewritten KeyboardNum calls this in place of the setting getter and passes the same
    /// GameManager the getter would have read.
    /// </summary>
    public static bool NumberShortcutsEnabled(GameManager game) =>
        ActiveInCombat || game.ConfigKeyboardShortcuts;
    /// <summary>
    /// Hints show when the mod is active and ShowNumberHints is on, or when the game's own setting
    /// is on.
    /// </summary>
    public static bool NumberHintsEnabled(GameManager game) =>
        (ActiveInCombat && Instance.showHints.Value) || game.ConfigKeyboardShortcuts;

    void OnDestroy()
    {
        operational = false;
        // Removes only the patches registered under this plugin's Id.
        harmony?.UnpatchAll(Id);
        // Clears the static only if it still points at this instance, so a newer instance keeps
        // its reference.
        if (Instance == this) Instance = null;
    }
}
