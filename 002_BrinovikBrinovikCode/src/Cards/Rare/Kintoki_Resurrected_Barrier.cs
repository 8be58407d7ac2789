/*
 * Moves every other card in hand, plus the whole discard and exhaust piles, into random positions
 * in the draw pile, then draws the card count of 5. Each pile is copied to a list first, because
 * moving cards changes the piles being walked.
 */
using BaseLib.Abstracts;
using BaseLib.Utils;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;

namespace Brinovik.BrinovikCode.Cards.Rare;

public class Kintoki_Resurrected_Barrier : BrinovikCard
{
    public Kintoki_Resurrected_Barrier() : base(1, CardType.Skill, CardRarity.Rare, TargetType.Self) { }

    public override string PortraitPath => CardPortrait("KintokiResurrectedBarrier.png");

    protected override IEnumerable<DynamicVar> CanonicalVars =>
        [ new CardsVar(5) ];

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay) {
        // This card is excluded so it is not sent to the draw pile while it is being played.
        var handCards = PileType.Hand.GetPile(Owner).Cards.Where(c => c != this).ToList();
        var discardCards = PileType.Discard.GetPile(Owner).Cards.ToList();
        var exhaustCards = PileType.Exhaust.GetPile(Owner).Cards.ToList();

        foreach (var card in handCards)
            await CardPileCmd.Add(card, PileType.Draw, CardPilePosition.Random);
        foreach (var card in discardCards)
            await CardPileCmd.Add(card, PileType.Draw, CardPilePosition.Random);
        foreach (var card in exhaustCards)
            await CardPileCmd.Add(card, PileType.Draw, CardPilePosition.Random);

        // Drawing happens only after every move, so it can pull the cards that were just
        // recovered.
        await CardPileCmd.Draw(choiceContext, DynamicVars.Cards.BaseValue, Owner);
    }

    protected override void OnUpgrade() {
        // Lowers the cost from 1 to 0.
        EnergyCost.UpgradeBy(-1);
    }
}
