// Stand-in for the host game: getting, discarding and using potions.
using System.Runtime.CompilerServices;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Entities.Cards;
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

    /// <summary>Rules a framework adds for its own target types: whether the creature may be targeted, null when the type is not its own.</summary>
    public static List<Func<TargetType, Creature, bool?>> CustomTargetRules { get; } = [];

    /// <summary>
    /// Whether the target fits the potion's target type: the owner for Self, a living player or enemy for the
    /// single-target types, a framework's rule for its own types; the other types take no chosen target.
    /// </summary>
    private static bool FitsTarget(PotionModel potion, Creature? target) => potion.TargetType switch
    {
        TargetType.Self => target == potion.Owner.Creature,
        TargetType.AnyPlayer or TargetType.AnyAlly => target is { IsAlive: true, IsPlayer: true },
        TargetType.AnyEnemy => target is { IsAlive: true, Side: CombatSide.Enemy },
        var type when !Enum.IsDefined(type) => target != null && CustomTargetRules.Select(rule => rule(type, target)).FirstOrDefault(fits => fits != null) == true,
        _ => true,
    };

    /// <summary>Uses a potion on a target: checks its usage and target, takes it out of its slot, then OnUse.</summary>
    public static async Task<bool> Use(PotionModel potion, Creature? target)
    {
        var inCombat = potion.Owner.Creature.CombatState != null;
        if (potion.Usage == PotionUsage.CombatOnly && !inCombat) return false;
        if (!potion.PassesCustomUsabilityCheck) return false;
        if (!FitsTarget(potion, target)) return false;
        potion.RemoveBeforeUse();
        await potion.InvokeOnUse(new ThrowingPlayerChoiceContext(), target);
        return true;
    }
}
