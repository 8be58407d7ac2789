/*
 * Whenever a card owned by another player is exhausted, flashes and gives the owner 1 block; the
 * owner's own exhausted cards do nothing.
 */
using BaseLib.Abstracts;
using BaseLib.Utils;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Relics;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.CommonUi;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Nodes.Vfx.Backgrounds;
using MegaCrit.Sts2.Core.Nodes.Vfx.Backgrounds.CeremonialBeast;
using MegaCrit.Sts2.Core.Nodes.Vfx.Backgrounds.FallingEmbers;
using MegaCrit.Sts2.Core.ValueProps;
using Brinovik.BrinovikCode.Charaters;
using System;
using System.Security.Permissions;
using System.Threading.Tasks;

namespace Brinovik.BrinovikCode.Relic
{
    [Pool(typeof(BrinovikRelicPool))]
    public class Small_Bottle_Breeze : BrinovikRelics
    {
        public override RelicRarity Rarity => RelicRarity.Ancient;
        public override string PackedIconPath => "res://Brinovik/Images/Relics/SmallBottleBreeze.png";
        protected override string PackedIconOutlinePath => "res://Brinovik/Images/Relics/SmallBottleBreeze.png";
        protected override string BigIconPath => "res://Brinovik/Images/Relics/SmallBottleBreeze.png";
        /// <summary>
        /// The check below compares the card's owner with this relic's owner, so only cards of
        /// other players trigger the block.
        /// </summary>
        public override async Task AfterCardExhausted(PlayerChoiceContext choiceContext, CardModel card, bool fromAutoPlay)
        {
            // 只要不是自己的牌被消耗，就触发
            if (card.Owner != Owner)
            {
                // The block is a fixed 1 per exhausted card with the Move value property and no
                // card play attached; fast is false, so it is not the quick version of the
                // command.
                Flash();
                // 获得1点格挡
                await CreatureCmd.GainBlock(
                    Owner.Creature,
                    1m,                          // 格挡数值
                    ValueProp.Move,
                    cardPlay: null,              // 无关联卡牌
                    fast: false
                );
            }
        }
    }
}
