/*
 * Hooks CreatureCmd.SetCurrentHp for the creature of BrinovikOutCombatManager's current player. HP
 * set to zero or below plays the death animation. An HP rise outside combat is reported as an
 * out-of-combat heal.
 */
using HarmonyLib;
using Brinovik.BrinovikCode;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Entities.Players;
using System.Threading.Tasks;

namespace Brinovik.BrinovikCode;

[HarmonyPatch]
public static class BrinovikDeathPatch
{
    // PREFIX: 在 SetCurrentHp 执行前捕获原始血量
    [HarmonyPatch(typeof(CreatureCmd), nameof(CreatureCmd.SetCurrentHp))]
    [HarmonyPrefix]
    static void OnSetCurrentHpPrefix(Creature creature, out decimal __state)
    {
        // Harmony hands this __state from the prefix to the postfix; a null creature records 0.
        __state = creature?.CurrentHp ?? 0;
    }

    // POSTFIX: 在 SetCurrentHp 执行完成后处理
    [HarmonyPatch(typeof(CreatureCmd), nameof(CreatureCmd.SetCurrentHp))]
    [HarmonyPostfix]
    static void OnSetCurrentHp(Creature creature, decimal amount, decimal __state)
    {
        if (creature != BrinovikOutCombatManager.CurrentPlayer?.Creature) return;

        if (amount <= 0)
        {
            BrinovikAnimHelper.PlayDeath();
        }
        else if (!CombatManager.Instance.IsInProgress && amount > __state)
        {
            // 非战斗 + 血量增加 = 治愈
            var player = BrinovikOutCombatManager.CurrentPlayer;
            // The heal is the difference from the captured HP; for example, HP 40 set to 55
            // reports 15.
            decimal healAmount = amount - __state;
            // The discarded task does not delay the game call, and TrackHealSafe swallows any
            // exception from tracking.
            _ = TrackHealSafe(player, healAmount);
        }
    }

    private static async Task TrackHealSafe(Player player, decimal amount)
    {
        try
        {
            await BrinovikOutCombatManager.TrackOutCombatHeal(player, amount);
        }
        catch { }
    }
}
