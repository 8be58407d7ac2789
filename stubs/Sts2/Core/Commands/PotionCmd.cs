// Stand-in for the host game: getting, discarding and using potions.
using System.Runtime.CompilerServices;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Entities.Potions;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Models;

namespace MegaCrit.Sts2.Core.Commands;

public struct PotionProcureResult
{
    public bool success;
    public PotionModel? potion;
}

public static class PotionCmd
{
    public static Task<PotionProcureResult> TryToProcure<T>(Player player) where T : PotionModel =>
        TryToProcure(ModelDb.Potion<T>(), player);

    /// <summary>Puts the potion into a free slot; fails when every slot is full.</summary>
    public static Task<PotionProcureResult> TryToProcure(PotionModel potion, Player player)
    {
        if (!player.HasOpenPotionSlots) return Task.FromResult(new PotionProcureResult { success = false });
        if (!potion.IsMutable) potion = potion.ToMutable();
        player.AddPotionInternal(potion);
        return Task.FromResult(new PotionProcureResult { success = true, potion = potion });
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static Task Discard(PotionModel potion)
    {
        potion.Owner?.DiscardPotionInternal(potion, false);
        return Task.CompletedTask;
    }

    /// <summary>Uses a potion on a target: checks its usage, takes it out of its slot, then OnUse.</summary>
    public static async Task<bool> Use(PotionModel potion, Creature? target)
    {
        var inCombat = potion.Owner.Creature.CombatState != null;
        if (potion.Usage == PotionUsage.CombatOnly && !inCombat) return false;
        if (!potion.PassesCustomUsabilityCheck) return false;
        potion.RemoveBeforeUse();
        await potion.InvokeOnUse(new ThrowingPlayerChoiceContext(), target);
        return true;
    }
}
