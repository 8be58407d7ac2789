/*
 * Buff that raises its owner's maximum energy by its amount. At the start of each of that player's
 * turns, it grants that much mana and heals the owner by the same amount.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Powers;

[RegisterPower]
public class Mlfzjn : ModPowerTemplate
{
    public override PowerType Type => PowerType.Buff;

    public override PowerStackType StackType => PowerStackType.Single;

    public override PowerAssetProfile AssetProfile => new PowerAssetProfile(
        IconAssetPath: "res://EVREVEL/ui/powers/mlfzjn.png",
        BigIconAssetPath: "res://EVREVEL/ui/powers/mlfzjn.png"
    );

    protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
    [
        HoverTipFactory.ForEnergy(this)
    ];

    public override decimal ModifyMaxEnergy(Player player, decimal amount)
    {
        // Other players' maximum energy passes through unchanged. For the owner, Amount 2 turns a
        // base of 3 into 5.
        if (player != Owner.Player)
        {
            return amount;
        }

        return amount + Amount;
    }

    public override async Task AfterPlayerTurnStart(
        PlayerChoiceContext choiceContext,
        Player player)
    {
        if (player == Owner.Player)
        {
            await ManaConstants.GainMana(Owner.Player, Amount);
            await CreatureCmd.Heal(Owner, Amount);
        }
    }
}
