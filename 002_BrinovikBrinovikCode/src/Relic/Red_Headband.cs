/*
 * On the owner's first turn of a combat, creates a Bravery card and puts it on top of the owner's
 * draw pile with a preview of the addition.
 */
using BaseLib.Abstracts;
using BaseLib.Utils;
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Relics;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Cards;
using MegaCrit.Sts2.Core.Models.Monsters;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.Nodes;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.CommonUi;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Nodes.Vfx.Backgrounds;
using MegaCrit.Sts2.Core.Nodes.Vfx.Backgrounds.CeremonialBeast;
using MegaCrit.Sts2.Core.Nodes.Vfx.Backgrounds.CrystalSphere;
using MegaCrit.Sts2.Core.Nodes.Vfx.Backgrounds.FallingEmbers;
using Brinovik.BrinovikCode.Cards.Token;
using Brinovik.BrinovikCode.Charaters;
using Brinovik.BrinovikCode.Powers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Permissions;
using System.Threading.Tasks;

namespace Brinovik.BrinovikCode.Relic
{
    [Pool(typeof(BrinovikRelicPool))]
    public class Red_Headband : BrinovikRelics
    {
        public override RelicRarity Rarity => RelicRarity.Uncommon;
        public override string PackedIconPath => "res://Brinovik/Images/Relics/RedHeadband.png";
        protected override string PackedIconOutlinePath => "res://Brinovik/Images/Relics/RedHeadband.png";
        protected override string BigIconPath => "res://Brinovik/Images/Relics/RedHeadband.png";
        /// <summary>
        /// The hover tip shows the Bravery card together with that card's own hover tips.
        /// </summary>
        protected override IEnumerable<IHoverTip> ExtraHoverTips => HoverTipFactory.FromCardWithCardHoverTips<Bravery>();
        /// <summary>
        /// Runs at each side's turn start, but acts only when the owner takes part and their turn
        /// number is 1 or below, so one Bravery is added per combat.
        /// </summary>
        public override async Task BeforeSideTurnStart(PlayerChoiceContext choiceContext, CombatSide side, IReadOnlyList<Creature> participants, ICombatState combatState)
        {
            // 只在玩家方回合开始时触发，且仅限第一回合
            if (participants.Contains(Owner.Creature) && Owner.PlayerCombatState.TurnNumber <= 1)
            {
                Flash();
                // The card is created through the combat state with the owner as its owner, so it
                // belongs to this player.
                CardModel card = combatState.CreateCard(ModelDb.Card<Bravery>(), Owner);

                // Placing it on top of the draw pile makes it the next card drawn; the added card
                // returned by the pile command is passed on to show the preview.
                CardCmd.PreviewCardPileAdd(await CardPileCmd.AddGeneratedCardToCombat(card, PileType.Draw, Owner, CardPilePosition.Top));
            }
        }
    }
}
