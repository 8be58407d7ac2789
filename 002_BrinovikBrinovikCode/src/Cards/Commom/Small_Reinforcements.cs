/*
 * Builds a list of newly created Shikigami_Of_Brinovik tokens, one for each point of the Cards
 * var. All of them are then added to the draw pile in a single call, and the cards that actually
 * landed are shown in one horizontal preview.
 */
using BaseLib.Extensions;
using Godot;
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using MegaCrit.Sts2.Core.CardSelection;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Localization.Formatters;
using MegaCrit.Sts2.Core.LocalizationNew;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.CommonUi;
using MegaCrit.Sts2.Core.Nodes.Vfx.Backgrounds;
using MegaCrit.Sts2.Core.ValueProps;
using Brinovik.BrinovikCode.Cards.Token;
using Brinovik.BrinovikCode.Extensions;
using Brinovik.BrinovikCode.Powers;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using static System.Collections.Specialized.BitVector32;

namespace Brinovik.BrinovikCode.Cards.Commom
{
    /// <summary>
    /// Common skill costing 2 that shuffles Shikigami_Of_Brinovik tokens into the draw pile; the
    /// count comes from the Cards var, 2 base and 3 upgraded.
    /// </summary>
    public class Small_Reinforcements:BrinovikCard
    {
        public Small_Reinforcements() : base(2, CardType.Skill, CardRarity.Common, TargetType.Self) { }

        public override string PortraitPath => CardPortrait("SmallReinforcements.png");
        protected override IEnumerable<DynamicVar> CanonicalVars => new[]
        {
            new CardsVar(2),
        };

        protected override IEnumerable<IHoverTip> ExtraHoverTips =>
        [
            HoverTipFactory.FromCard<Shikigami_Of_Brinovik>(),
        ];
        protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
        {
            // IntValue reads the current value, so an upgraded card creates 3 tokens instead of 2.
            // A value of zero leaves the list empty and adds nothing.
            var cardsToAdd = DynamicVars.Cards.IntValue;
            var cards = new List<CardModel>();
            for (int i = 0; i < cardsToAdd; i++)
            {
                var shikigami = CombatState.CreateCard<Shikigami_Of_Brinovik>(Owner);
                cards.Add(shikigami);
            }
            // Adding the cards in one batch means the preview below can show the whole group at
            // once.
            var result = await CardPileCmd.AddGeneratedCardsToCombat(cards, PileType.Draw, this.Owner);
            // The preview is built from the returned result, not from the local list, so it shows
            // only what the pile command reports as added.
            CardCmd.PreviewCardPileAdd(result, 1.2f, CardPreviewStyle.HorizontalLayout);
        }
        protected override void OnUpgrade()
        {
            DynamicVars.Cards.UpgradeValueBy(1m);
        }
    }
}
