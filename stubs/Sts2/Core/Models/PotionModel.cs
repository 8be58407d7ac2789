// Stand-in for the host game: the potion model (kept in a player's slots, used once).
using System.Runtime.CompilerServices;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Entities.Potions;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;

namespace MegaCrit.Sts2.Core.Models;

public abstract class PotionModel : AbstractModel
{
    public abstract PotionRarity Rarity { get; }
    public abstract PotionUsage Usage { get; }
    public abstract TargetType TargetType { get; }

    public Player Owner { get; internal set; } = null!;

    public virtual bool CanBeGeneratedInCombat => true;
    public virtual bool PassesCustomUsabilityCheck => true;

    protected virtual IEnumerable<IHoverTip> ExtraHoverTips => [];

    public IEnumerable<IHoverTip> HoverTips => ExtraHoverTips;

    protected virtual Task OnUse(PlayerChoiceContext choiceContext, Creature? target) => Task.CompletedTask;

    internal Task InvokeOnUse(PlayerChoiceContext choiceContext, Creature? target) => OnUse(choiceContext, target);

    /// <summary>Discards the potion from its slot (nothing to await: a patch may skip it without leaving a task).</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Discard() => _ = PotionCmd.Discard(this);

    /// <summary>Takes the potion out of its slot just before it is used.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RemoveBeforeUse() => Owner.RemoveUsedPotionInternal(this);

    public PotionModel ToMutable() => (PotionModel)CreateMutable();
}
