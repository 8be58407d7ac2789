// Stand-in for the host game: the relic model (owned by a player for the whole run) and its own hooks.
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Entities.Relics;
using MegaCrit.Sts2.Core.HoverTips;

namespace MegaCrit.Sts2.Core.Models;

public abstract class RelicModel : AbstractModel
{
    public abstract RelicRarity Rarity { get; }

    public Player Owner { get; internal set; } = null!;

    public RelicStatus Status { get; set; }

    public virtual bool ShowCounter => false;
    public virtual int DisplayAmount => 0;
    public virtual bool HasUponPickupEffect => false;
    public virtual bool IsUsedUp => false;
    public virtual string PackedIconPath => string.Empty;
    protected virtual string PackedIconOutlinePath => string.Empty;
    protected virtual string BigIconPath => string.Empty;

    protected virtual IEnumerable<IHoverTip> ExtraHoverTips => [];

    public IEnumerable<IHoverTip> HoverTips => ExtraHoverTips;

    public int FlashCount { get; private set; }

    public void Flash() => FlashCount++;

    /// <summary>Raised when the number shown on the relic changes.</summary>
    public event Action? DisplayAmountChanged;

    public void InvokeDisplayAmountChanged() => DisplayAmountChanged?.Invoke();

    public virtual Task AfterObtained() => Task.CompletedTask;

    /// <summary>The relic an upgrade of this one gives, if any.</summary>
    public virtual RelicModel? GetUpgradeReplacement() => null;

    public RelicModel ToMutable() => (RelicModel)CreateMutable();

    public override string ToString() => ShowCounter ? $"{GetType().Name}[{DisplayAmount}]" : GetType().Name;
}
