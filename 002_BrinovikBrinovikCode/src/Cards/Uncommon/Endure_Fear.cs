/*
 * Moves randomly chosen cards from the owner's exhaust pile back onto the top of their draw pile.
 * It moves up to the CardsVar count, which is 3 and becomes 4 when upgraded.
 */
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Cards;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.ValueProps;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Templates;
using MegaCrit.Sts2.Core.Localization;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;
using Brinovik.BrinovikCode.Extensions;

namespace Brinovik.BrinovikCode.Cards.Uncommon;

public class Endure_Fear : BrinovikCard
{
    public Endure_Fear() : base(1, CardType.Skill, CardRarity.Uncommon, TargetType.Self) { }

    public override string PortraitPath => CardPortrait("EndureFear.png");

    protected override IEnumerable<DynamicVar> CanonicalVars => new DynamicVar[]
    {
        new CardsVar(3)
    };

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        CardPile exhaustPile = PileType.Exhaust.GetPile(Owner);
        // Works on a copy, so picked cards can be removed from the candidates while
        // CardPileCmd.Add changes the real pile.
        List<CardModel> cardsInExhaust = new List<CardModel>(exhaustPile.Cards);

        // Caps the loop at the exhaust pile's size. With 2 exhausted cards and a count of 3, both
        // cards move; with an empty exhaust pile, nothing happens.
        int toDrawPileCount = Math.Min(DynamicVars.Cards.IntValue, cardsInExhaust.Count);

        for (int i = 0; i < toDrawPileCount; i++)
        {
            CardModel? cardModel = Owner.RunState.Rng.CombatCardSelection.NextItem(cardsInExhaust);
            if (cardModel != null)
            {
                // Removing the pick from the copy keeps the same card from being chosen twice.
                cardsInExhaust.Remove(cardModel);
                await CardPileCmd.Add(cardModel, PileType.Draw, CardPilePosition.Top, null, false);
            }
        }
    }

    protected override void OnUpgrade()
    {
        DynamicVars.Cards.UpgradeValueBy(decimal.One);
    }
}
