/*
 * Harmony patches around the Mlfc card and its Mlfcpotion seal potion. One patch adds a custom
 * unplayable flag to Mlfc when its owner has no free potion slot, and another turns that flag into
 * a combat message. Several patches block discarding an Mlfcpotion on different discard routes.
 * Patches on potion add, discard and used-potion removal redraw Mlfc cards in hand, so their
 * playable look follows slot changes.
 */
using System.Reflection;
using Godot;
using HarmonyLib;
using EVREVEL.Scripts.Cards;
using EVREVEL.Scripts.Potions;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Cards;
using MegaCrit.Sts2.Core.Nodes.Cards.Holders;
using MegaCrit.Sts2.Core.Nodes.Potions;
using PlayerEntity = MegaCrit.Sts2.Core.Entities.Players.Player;

namespace EVREVEL.Scripts;

// Marks an Mlfc card unplayable while its owner has no open potion slot.
[HarmonyPatch]
internal static class MlfcPotionSlotsFullReasonPatch
{
	private static MethodBase TargetMethod()
	{
		// Picks the CanPlay overload with by-ref UnplayableReason and AbstractModel parameters, so
		// the postfix can edit the reason the caller receives.
		return AccessTools.Method(
			typeof(CardModel),
			"CanPlay",
			new[] { typeof(UnplayableReason).MakeByRefType(), typeof(AbstractModel).MakeByRefType() });
	}

	private static void Postfix(CardModel __instance, ref UnplayableReason reason)
	{
		if (__instance is not Mlfc || __instance.Owner.HasOpenPotionSlots)
		{
			return;
		}

		// When flag 16 or 32 is already set, the reason is left unchanged and no slot message is
		// added.
		if (reason.HasFlag((UnplayableReason)16) || reason.HasFlag((UnplayableReason)32))
		{
			return;
		}

		// ORing keeps any existing flags, and the dialogue patch below looks for this same 128
		// bit.
		reason |= (UnplayableReason)128;
	}
}

// Supplies the dialogue line for the potion-slots-full reason.
[HarmonyPatch]
internal static class MlfcPotionSlotsFullDialoguePatch
{
	private static MethodBase TargetMethod()
	{
		// The extension class is resolved by its name at runtime, not through a compile-time type
		// reference.
		var extensionType = AccessTools.TypeByName(
			"MegaCrit.Sts2.Core.Entities.Cards.UnplayableReasonExtensions");

		return AccessTools.Method(extensionType, "GetPlayerDialogueLine");
	}

	private static void Postfix(UnplayableReason reason, ref LocString __result)
	{
		// Whenever bit 128 is present, the slot message replaces the line the game chose, even
		// when other flags are also set.
		if (reason.HasFlag((UnplayableReason)128))
		{
			__result = new LocString("combat_messages", "EVREVEL_POTION_SLOTS_FULL");
		}
	}
}
// Disable the potion popup's native Discard button for EVREVEL seal potions.
[HarmonyPatch(typeof(NPotionPopup), "_Ready")]
internal static class MlfcPotionPopupPatch
{
	private static void Postfix(NPotionPopup __instance)
	{
		if (GetPotion(__instance) is not Mlfcpotion)
		{
			return;
		}

		// The private field and its Disable method are both found by reflection; if either is
		// missing, the button stays enabled.
		var discardButton = AccessTools.Field(typeof(NPotionPopup), "_discardButton")?
			.GetValue(__instance);
		discardButton?.GetType().GetMethod("Disable")?.Invoke(discardButton, null);
	}

	internal static PotionModel? GetPotion(NPotionPopup popup)
	{
		return AccessTools.Property(typeof(NPotionPopup), "Potion")?.GetValue(popup) as PotionModel;
	}
}
// Also guard the button handler, not only the button's state.
[HarmonyPatch(typeof(NPotionPopup), "OnDiscardButtonPressed")]
internal static class MlfcPotionPopupDiscardPatch
{
	private static bool Prefix(NPotionPopup __instance)
	{
		// Returning false skips the original handler, so pressing the button does nothing for a
		// seal potion.
		return MlfcPotionPopupPatch.GetPotion(__instance) is not Mlfcpotion;
	}
}
// Some flows call the command directly instead of PotionModel.Discard.
// Skip the discard for seal potions.
[HarmonyPatch(typeof(PotionCmd), "Discard")]
internal static class MlfcPotionCmdDiscardPatch
{
	private static bool Prefix(PotionModel potion, ref Task __result)
	{
		if (potion is not Mlfcpotion)
		{
			return true;
		}

		// Callers that await the command get an already completed task instead of a null one.
		__result = Task.CompletedTask;
		return false;
	}

	/// <summary>
	/// Harmony runs postfixes even when a prefix skipped the original, so Mlfc cards are refreshed
	/// on every discard attempt.
	/// </summary>
	private static void Postfix(PotionModel potion)
	{
		MlfcPotionSlotRefresh.RefreshMlfcCards(potion.Owner);
	}
}
// Also protect the model API, in case a path bypasses PotionCmd.
[HarmonyPatch(typeof(PotionModel), "Discard")]
internal static class MlfcPotionModelDiscardPatch
{
	private static bool Prefix(PotionModel __instance)
	{
		return __instance is not Mlfcpotion;
	}
}
// Last-resort guard: keep seal potions out of the player's internal discard.
[HarmonyPatch(typeof(MegaCrit.Sts2.Core.Entities.Players.Player), "DiscardPotionInternal")]
internal static class MlfcDiscardPotionRefreshPatch
{
	private static bool Prefix(PotionModel potion, bool silent)
	{
		return potion is not Mlfcpotion;
	}

	private static void Postfix(PlayerEntity __instance)
	{
		MlfcPotionSlotRefresh.RefreshMlfcCards(__instance);
	}
}
[HarmonyPatch(typeof(PlayerEntity), "AddPotionInternal")]
internal static class MlfcAddPotionRefreshPatch
{
    private static void Postfix(PlayerEntity __instance)
    {
        MlfcPotionSlotRefresh.RefreshMlfcCards(__instance);
    }
}
// Restore the stored card from the owner slot before the seal potion is removed for use.
[HarmonyPatch(typeof(PotionModel), "RemoveBeforeUse")]
internal static class MlfcPotionRemoveBeforeUsePatch
{
	/// <summary>
	/// As a prefix, this hydrates the stored card before the original removal code runs.
	/// </summary>
	private static void Prefix(PotionModel __instance)
	{
		if (__instance is Mlfcpotion potion)
		{
			potion.HydrateStoredCardFromOwnerSlot();
		}
	}
}
[HarmonyPatch(typeof(PlayerEntity), "RemoveUsedPotionInternal")]
internal static class MlfcRemoveUsedPotionRefreshPatch
{
	private static void Postfix(PlayerEntity __instance)
	{
		MlfcPotionSlotRefresh.RefreshMlfcCards(__instance);
	}
}
internal static class MlfcPotionSlotRefresh
{
    public static void RefreshMlfcCards(PlayerEntity? player)
    {
        // Outside combat there is no hand to redraw, so the refresh is skipped.
        if (player?.Creature?.CombatState == null)
        {
            return;
        }

        foreach (var card in PileType.Hand.GetPile(player).Cards.OfType<Mlfc>())
        {
            var node = NCard.FindOnTable(card, PileType.Hand);
            if (node == null)
            {
                continue;
            }

            node.UpdateVisuals(PileType.Hand, CardPreviewMode.Normal);

            // The holder updates immediately and once more through CallDeferred, which Godot runs
            // at idle time after the current frame's processing.
            if (node.GetParent() is NHandCardHolder holder)
            {
                holder.UpdateCard();
                holder.CallDeferred("UpdateCard");
            }
        }
    }
}
