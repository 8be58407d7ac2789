/*
 * Skill card that moves random cards from the owner's exhaust pile to the bottom of the draw pile,
 * up to the CardsVar limit.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.LocalizationKeys;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Cards;

namespace Brinovik.BrinovikCode.Cards.Uncommon
{
  public class Not_Die : BrinovikCard
  {
    public Not_Die()
      : base(2, CardType.Skill, CardRarity.Uncommon, TargetType.Self)
    {
    }

    public override string PortraitPath => CardPortrait("NotDie.png");

    protected override IEnumerable<DynamicVar> CanonicalVars => new DynamicVar[1]
    {
      new CardsVar(6)
    };

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
      var exhaustPile = PileType.Exhaust.GetPile(Owner);
      // The exhaust pile is copied into a local list, so picked cards can be taken out of the list
      // without changing the pile while the loop runs. This also stops a card from being picked
      // twice.
      var cardsInExhaust = exhaustPile.Cards.ToList();
      // The number of moves is capped by the cards available. For example, with a limit of 6 and 4
      // exhausted cards, all 4 are moved; with an empty pile, the loop does not run.
      int toDrawPileCount = Math.Min(this.DynamicVars.Cards.IntValue, cardsInExhaust.Count);

      for (int i = 0; i < toDrawPileCount; i++)
      {
        // Cards are picked with the run's combat card-selection random source.
        var cardModel = this.Owner.RunState.Rng.CombatCardSelection.NextItem<CardModel>(cardsInExhaust);
        if (cardModel != null)
        {
          cardsInExhaust.Remove(cardModel);
          await CardPileCmd.Add(cardModel, PileType.Draw, CardPilePosition.Bottom);
        }
      }
    }

    protected override void OnUpgrade()
    {
      // The upgraded card exhausts itself and returns up to 9 cards instead of 6.
      AddKeyword(CardKeyword.Exhaust);
      this.DynamicVars.Cards.UpgradeValueBy(3M);
      
    }
  }
}
