/*
 * Rewrites three game methods so that their one read of the Keyboard Shortcuts setting calls a
 * Plugin method instead, and that method can also answer true while the mod is active in combat.
 * The number-key handler gets the shortcut check, and the combat and card label displays get the
 * hint check. Each transpiler throws unless it finds exactly one read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using HarmonyLib;

namespace CardHotkeys;

public static class NumericGateIl
{
    public static IEnumerable<CodeInstruction> ReplaceSettingRead(IEnumerable<CodeInstruction> instructions, bool hints)
    {
        var code = instructions.ToList();
        var getter = AccessTools.PropertyGetter(typeof(GameManager), nameof(GameManager.ConfigKeyboardShortcuts));
        var replacement = AccessTools.Method(typeof(Plugin),
            hints ? nameof(Plugin.NumberHintsEnabled) : nameof(Plugin.NumberShortcutsEnabled));
        int replaced = 0;
        foreach (var instruction in code)
        {
            if (!instruction.Calls(getter))
                continue;
            // Changing only the call target works because the getter's GameManager instance is
            // already on the stack and becomes the static replacement's single argument.
            instruction.opcode = OpCodes.Call;
            instruction.operand = replacement;
            replaced++;
        }

        // Throwing here makes PatchAll fail. Plugin.Awake catches that failure, unpatches and
        // disables the mod, so a game build with zero or several reads is never half-patched.
        if (replaced != 1)
            throw new InvalidOperationException($"Expected one keyboard setting read, found {replaced}. Game version may be incompatible.");
        return code;
    }
}

[HarmonyPatch(typeof(BattleMatch.BattleKeyboard), nameof(BattleMatch.BattleKeyboard.KeyboardNum))]
static class NumericPermissionPatch
{
    static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
    {
        return NumericGateIl.ReplaceSettingRead(instructions, hints: false);
    }
}

[HarmonyPatch(typeof(BattleMatch.BattleKeyboard), nameof(BattleMatch.BattleKeyboard.ShowCombatKeyboardByConfig))]
static class CombatHintsPatch
{
    static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
    {
        return NumericGateIl.ReplaceSettingRead(instructions, hints: true);
    }
}

[HarmonyPatch(typeof(CardItem), nameof(CardItem.ShowKeyNum))]
static class CardHintsPatch
{
    static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
    {
        return NumericGateIl.ReplaceSettingRead(instructions, hints: true);
    }
}
