// Stand-in for the host game: applying, stacking, decrementing and removing powers.
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Hooks;
using MegaCrit.Sts2.Core.Models;

namespace MegaCrit.Sts2.Core.Commands;

public static class PowerCmd
{
    public static async Task<T?> Apply<T>(PlayerChoiceContext choiceContext, Creature target, decimal amount,
        Creature? applier, CardModel? cardSource = null, bool silent = false) where T : PowerModel =>
        (T?)await Apply(choiceContext, typeof(T), target, amount, applier, cardSource);

    public static async Task<T?> Apply<T>(PlayerChoiceContext choiceContext, Creature target, decimal amount,
        Creature? applier, AbstractModel? source, bool silent = false) where T : PowerModel =>
        (T?)await Apply(choiceContext, typeof(T), target, amount, applier, source as CardModel);

    public static async Task<T?> Apply<T>(PlayerChoiceContext choiceContext, IEnumerable<Creature> targets, decimal amount,
        Creature? applier, CardModel? cardSource = null, bool silent = false) where T : PowerModel
    {
        T? last = null;
        foreach (var target in targets.ToList())
            last = (T?)await Apply(choiceContext, typeof(T), target, amount, applier, cardSource) ?? last;
        return last;
    }

    /// <summary>Applies a power of the given power's type.</summary>
    public static Task<PowerModel?> Apply(PlayerChoiceContext choiceContext, PowerModel power, Creature target, decimal amount,
        Creature? applier, CardModel? cardSource = null) =>
        Apply(choiceContext, power.GetType(), target, amount, applier, cardSource);

    /// <summary>
    /// A new power is made from its canonical model (owner and applier set, internal data made, AfterApplied);
    /// an existing one adds the amount (Counter and Single: one instance per creature; Multi adds another
    /// instance). Then AfterPowerAmountChanged with the change, and removal at 0.
    /// </summary>
    private static async Task<PowerModel?> Apply(PlayerChoiceContext choiceContext, Type type, Creature target, decimal amount,
        Creature? applier, CardModel? cardSource)
    {
        var change = (int)amount;
        if (change == 0 || target.IsDead) return null;
        var canonical = (PowerModel)ModelDb.Get(type);
        var existing = canonical.StackType == PowerStackType.Multi ? null : target.PowerList.FirstOrDefault(p => p.GetType() == type);
        PowerModel power;
        if (existing == null)
        {
            if (change < 0 && !canonical.AllowsNegative) return null;
            power = canonical.ToMutable();
            power.Owner = target;
            power.Applier = applier;
            power.Amount = change;
            power.SetUpInternalData();
            target.PowerList.Add(power);
            await power.AfterApplied(applier, cardSource);
        }
        else
        {
            power = existing;
            power.Amount += change;
        }
        await AfterAmountChanged(choiceContext, power, change, applier, cardSource);
        return power;
    }

    /// <summary>AfterPowerAmountChanged with the change, then removal once the amount is spent (0, or below 0 where not allowed).</summary>
    private static async Task AfterAmountChanged(PlayerChoiceContext choiceContext, PowerModel power, int change,
        Creature? applier, CardModel? cardSource)
    {
        var listeners = Hook.ListenersOf(power.Owner) is { Count: > 0 } around ? around : [power];
        await Hook.Each(listeners, l => l.AfterPowerAmountChanged(choiceContext, power, change, applier, cardSource));
        if (power.Amount == 0 || (power.Amount < 0 && !power.AllowsNegative)) await Remove(power);
    }

    public static async Task Remove(PowerModel power)
    {
        var owner = power.Owner;
        if (owner == null || !owner.PowerList.Remove(power)) return;
        await power.AfterRemoved(owner);
    }

    /// <summary>Lowers the power's amount by one, removing it at 0.</summary>
    public static async Task Decrement(PowerModel power)
    {
        if (power.Owner == null || !power.Owner.PowerList.Contains(power)) return;
        power.Amount -= 1;
        await AfterAmountChanged(new ThrowingPlayerChoiceContext(), power, -1, null, null);
    }
}
