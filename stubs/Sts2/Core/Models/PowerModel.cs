// Stand-in for the host game: the power model (a stacking status on a creature) and its own hooks.
using Godot;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.HoverTips;

namespace MegaCrit.Sts2.Core.Models;

public abstract class PowerModel : AbstractModel
{
    protected static readonly Color _normalAmountLabelColor = new(1f, 1f, 1f);

    public abstract PowerType Type { get; }

    public abstract PowerStackType StackType { get; }

    public Creature Owner { get; internal set; } = null!;

    /// <summary>The creature that applied the power, when known.</summary>
    public Creature? Applier { get; internal set; }

    public int Amount { get; internal set; }

    public CombatState? CombatState => Owner?.CombatState;

    public virtual Color AmountLabelColor => _normalAmountLabelColor;

    protected virtual bool IsVisibleInternal => true;

    public bool IsVisible => IsVisibleInternal;

    /// <summary>How often the power flashed (its icon pulses; counted here instead).</summary>
    public int FlashCount { get; private set; }

    public void Flash() => FlashCount++;

    protected virtual IEnumerable<IHoverTip> ExtraHoverTips => [];

    public IEnumerable<IHoverTip> HoverTips => ExtraHoverTips;

    private object? _internalData;

    protected virtual object? InitInternalData() => null;

    protected T GetInternalData<T>() => (T)_internalData!;

    internal void SetUpInternalData() => _internalData = InitInternalData();

    /// <summary>False for powers whose owner's death does not count as a kill (minions).</summary>
    public virtual bool ShouldOwnerDeathTriggerFatal() => true;

    /// <summary>Whether the amount may go below 0 (Strength can; most powers are removed at 0).</summary>
    public virtual bool AllowsNegative => false;

    public virtual Task AfterApplied(Creature? applier, CardModel? cardSource) => Task.CompletedTask;

    public virtual Task AfterRemoved(Creature? oldOwner) => Task.CompletedTask;

    public PowerModel ToMutable() => (PowerModel)CreateMutable();

    public override string ToString() => $"{GetType().Name}({Amount})";
}
