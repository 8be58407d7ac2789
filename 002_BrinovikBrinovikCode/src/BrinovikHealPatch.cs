/*
 * Reports each CreatureCmd.Heal made outside combat on the current player's creature to
 * BrinovikOutCombatManager, without awaiting it.
 */
using HarmonyLib;
using Brinovik.BrinovikCode;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Context;
using System;
using System.Threading.Tasks;

namespace Brinovik.BrinovikCode;

[HarmonyPatch]
public static class BrinovikHealPatch
{
    [HarmonyPatch(typeof(CreatureCmd), nameof(CreatureCmd.Heal))]
    [HarmonyPostfix]
    static void OnHeal(Creature creature, decimal amount)
    {
        var player = BrinovikOutCombatManager.CurrentPlayer;
        // Any of these skips tracking: no player, a different creature, or a combat in progress.
        if (player == null) return;
        if (creature != player.Creature) return;
        if (CombatManager.Instance.IsInProgress) return;

        // The requested amount is passed on as given, and TrackHealSafe swallows any tracking
        // error.
        _ = TrackHealSafe(player, amount);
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
