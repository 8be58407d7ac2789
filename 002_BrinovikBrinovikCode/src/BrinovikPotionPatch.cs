using MegaCrit.Sts2.Core.Models.Potions;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Runs;
using MegaCrit.Sts2.Core.Commands;
using HarmonyLib;

namespace Brinovik.BrinovikCode;

/// <summary>
/// Patches the regen potion to record when it has been used.
/// </summary>
[HarmonyPatch]
public static class BrinovikPotionPatch
{
    /// <summary>
    /// Postfix on RegenPotion.OnUse — sets WasRegenPotionUsed.
    /// </summary>
    [HarmonyPatch(typeof(RegenPotion), "OnUse")]
    [HarmonyPostfix]
    private static void OnRegenPotionUsed()
    {
        // Only sets the flag; nothing in this patch clears it, so it stays true until other code
        // resets it.
        BrinovikOutCombatManager.WasRegenPotionUsed = true;
    }
}
