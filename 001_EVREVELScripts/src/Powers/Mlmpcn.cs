/*
 * At the start of its owner's turn, this buff drains 1 energy while it has fewer than 5 stacks, or
 * puts one Mlmpfs card into hand and removes itself once it has 5 or more. Before the owner's side
 * ends its turn, it spends 8 mana to add one more stack, or removes itself if the owner holds
 * fewer than 8 mana. Stacks therefore grow by one per turn only while the mana is paid.
 */
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Entities.Players;
using STS2RitsuLib.Combat.SecondaryResources;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Powers;

//自创标记 - Mlmpcn
[RegisterPower]
public class Mlmpcn : ModPowerTemplate
{
    public override PowerType Type => PowerType.Buff;

    public override PowerStackType StackType => PowerStackType.Counter;

    public override PowerAssetProfile AssetProfile => new(
        "res://EVREVEL/ui/powers/mlmpcn.png",
        "res://EVREVEL/ui/powers/mlmpcn.png");

    public override async Task AfterPlayerTurnStart(
        PlayerChoiceContext choiceContext,
        Player player)
    {
        if (player != Owner.Player)
        {
            return;
        }

        int chargeAmount = Amount;

        // 层数<5 -> 扣1点能量
        if (chargeAmount < 5)
        {
            await PlayerCmd.GainEnergy(-1, player);
        }
        
        // 层数>=5 -> 给手牌1张Mlmpfs并移除此能力
        else if (chargeAmount >= 5)
        {
            // Mlmpfs is added before the power is removed, so the card is granted while the power
            // still exists.
            await CardPileCmd.AddToCombatAndPreview<Cards.Mlmpfs>([Owner], PileType.Hand, 1, Owner.Player);
            
            await PowerCmd.Remove(this);
        }
    }

    public override async Task BeforeSideTurnEnd(
        PlayerChoiceContext choiceContext,
        CombatSide side,
        IEnumerable<Creature>? participants)
    {
        if (side != Owner.Side)
        {
            return;
        }

        int currentMana = SecondaryResourceCmd.Get(Owner.Player!, ManaConstants.FullId);
        
        if (currentMana >= 8)
        {
            await SecondaryResourceCmd.Spend(Owner.Player!, ManaConstants.FullId, 8, null, null);
            // For example, 4 stacks and 8 mana become 5 stacks, so the next turn start grants the
            // card instead of draining energy.
            await PowerCmd.Apply<Mlmpcn>(choiceContext, Owner, 1, Owner, null);
        }
        else
        {
            await PowerCmd.Remove(this);
        }
    }
}
