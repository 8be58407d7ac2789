using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Nodes.Rewards;
using STS2RitsuLib.Combat.SecondaryResources;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Powers;

/// <summary>
/// Secondary resource sync power - controls max mana cap.
/// Automatically syncs with the mana secondary resource system.
/// </summary>
[RegisterPower]
public class Mlsmmz : ModPowerTemplate, ISecondaryResourceHookListener
{
    /// <summary>
    /// A counter buff whose Amount acts as a floor for the owner's mana cap.
    /// </summary>
    public override PowerType Type => PowerType.Buff;

    public override PowerStackType StackType => PowerStackType.Counter;

    // Hide this power - it's just a sync mechanism
    protected override bool IsVisibleInternal => false;

    /// <summary>
    /// The icon is shared with the visible mana power since this one is hidden.
    /// </summary>
    public override PowerAssetProfile AssetProfile => new(
        "res://EVREVEL/ui/powers/mlml.png",
        "res://EVREVEL/ui/powers/mlml.png");

    /// <summary>
    /// Override max mana to match this power's amount.
    /// </summary>
    public decimal ModifyMaxSecondaryResource(
        SecondaryResourceMaxContext context,
        decimal amount)
    {
        // Only apply to mana resource
        if (context.Definition.Id != ManaConstants.FullId)
            return amount;

        // Only apply to the owner
        if (context.Player?.Creature != Owner)
            return amount;

        // If our amount is higher, use it as max
        if (amount > Amount)
            return amount;

        // Otherwise use our amount as max
        return Amount;
    }

    /// <summary>
    /// Sync current mana when secondary resource changes.
    /// </summary>
    public async Task AfterSecondaryResourceChanged(
        SecondaryResourceChangeContext context)
    {
        // Only sync mana resource
        if (context.Definition.Id != ManaConstants.FullId)
            return;

        // Only sync for the owner
        if (context.Player?.Creature != Owner)
            return;

        // Ensure the 聆s蓝量 power exists on the owner
        if (context.NewAmount > 0 &&
            !Owner.HasPower<Mlml>())
        {
            // Mlml is applied with 1 only when mana rises above 0 and it is missing, so it is not
            // stacked again on later changes; no player choice context exists in this hook, so a
            // throwing one is passed.
            await PowerCmd.Apply<Mlml>(
                new ThrowingPlayerChoiceContext(),
                Owner,
                1M,
                Owner,
                null);
        }
    }
}
