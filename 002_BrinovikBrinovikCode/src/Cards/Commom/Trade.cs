/*
 * Common skill costing 1, or 0 when upgraded, that lets the owner pick one card from the draw pile
 * and moves it to the hand. It then adds a newly created Curse to the discard pile, whether or not
 * a card was picked.
 */
using BaseLib.Abstracts;
using Godot;
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using MegaCrit.Sts2.Core.CardSelection;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Nodes.CommonUi;
using MegaCrit.Sts2.Core.Nodes.Vfx.Backgrounds;
using Brinovik.BrinovikCode.Cards.Status;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Brinovik.BrinovikCode.Cards.Commom
{
    public class Trade :BrinovikCard
    {
        public Trade() : base(1, CardType.Skill, CardRarity.Common, TargetType.Self) { }

        public override string PortraitPath => CardPortrait("Trade.png");
        protected override IEnumerable<IHoverTip> ExtraHoverTips =>
        [
            HoverTipFactory.FromCard<Curse>()
         ];

        protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
        {
            // The 1 limits the selection to a single card.
            var prefs = new CardSelectorPrefs(SelectionScreenPrompt, 1);
            var drawPile = PileType.Draw.GetPile(Owner);

            // FirstOrDefault yields null when the pile is empty or nothing is chosen.
            var getCardModel = (await CardSelectCmd.FromSimpleGrid(choiceContext, drawPile.Cards, Owner, prefs)).FirstOrDefault();

            if (getCardModel != null)
            {
                await CardPileCmd.Add(getCardModel, PileType.Hand);
            }

            // The Curse is added even when the selection came back empty.
            var card = CombatState.CreateCard<Curse>(Owner);
            var result = await CardPileCmd.AddGeneratedCardToCombat(card, PileType.Discard, Owner);
            CardCmd.PreviewCardPileAdd(result, 1.2f, CardPreviewStyle.HorizontalLayout);
        }

        protected override void OnUpgrade()
        {
            // The energy cost drops from 1 to 1 - 1 = 0.
            EnergyCost.UpgradeBy(-1);
        }
    }
}
