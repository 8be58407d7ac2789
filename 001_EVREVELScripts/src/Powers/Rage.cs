/*
 * Cuts damage dealt by its owner to 15% for the rest of the owner's side's turn, then removes
 * itself when that turn ends. Damage from other dealers passes through unchanged.
 */
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.ValueProps;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using MegaCrit.Sts2.Core.Commands.Builders;
using System;
using MegaCrit.Sts2.Core.Random;
using MegaCrit.Sts2.Core.Entities.Cards;
using System.Collections.Generic;
namespace EVREVEL.Scripts.Powers
{
    [RegisterPower]
    public class Rage : ModPowerTemplate
    {

        public override PowerType Type => PowerType.None;

        public override PowerStackType StackType => PowerStackType.Single;
        
        public override PowerAssetProfile AssetProfile => new(
            IconPath: "res://EVREVEL/ui/powers/rage.png",
            BigIconPath: "res://EVREVEL/ui/powers/rage.png"
        );

        public override decimal ModifyDamageMultiplicative(
            Creature? target,
            decimal amount,
            ValueProp props,
            Creature? dealer,
            CardModel? cardSource,
            CardPlay? cardPlay)
        {
            // A multiplier of 1 leaves damage unchanged for every dealer except the owner.
            if (dealer != Owner)
                return 1m;

            // The owner's damage is scaled by 0.15: for example, 20 becomes 3 before any rounding
            // the game applies.
            return 0.15m;  // ★ 0.15（15%）
        }

        public override async Task AfterSideTurnEnd(PlayerChoiceContext choiceContext, CombatSide side, IEnumerable<Creature> participants)
        {
            // Only the end of the owner's own side's turn removes the power. The opposing side's
            // turn end leaves it in place.
            if (side != Owner.Side)
                return;

            // ★ 回合结束时移除 power
            await PowerCmd.Remove(this);
        }
    }
}
