/*
 * Turn_Filth_Ashes, a 2-cost rare skill, first removes from combat every status card its owner
 * holds outside the exhaust pile. It then moves up to its Cards value of randomly chosen cards
 * from the exhaust pile into the draw pile, using the combat card-selection RNG. Upgrading raises
 * that value from 3 to 5.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Characters;

namespace Brinovik.BrinovikCode.Cards.Rare
{
    public class Turn_Filth_Ashes : BrinovikCard
    {
        public Turn_Filth_Ashes() : base(2, CardType.Skill, CardRarity.Rare, TargetType.Self)
        {
        }
        
        public override string PortraitPath => BrinovikCard.CardPortrait("TurnFilthAshes.png");

        protected override IEnumerable<DynamicVar> CanonicalVars => [
            new CalculationBaseVar(0m),
            new CalculationExtraVar(1m),
            new CardsVar(3)
        ];

        protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
        {
            var owner = base.Owner;
            // The query is materialised before removal so that the list stays fixed while the
            // cards leave combat.
            var statuses = GetStatuses(owner).ToList();
            if (statuses.Count > 0)
            {
                await CardPileCmd.RemoveFromCombat(statuses);
            }

            // Statuses are removed before this step but exhausted statuses are left in place, so
            // they can be among the cards moved back to the draw pile.
            var exhaustPile = PileType.Exhaust.GetPile(Owner);
            var cardsInExhaust = exhaustPile.Cards.ToList();
            // Caps the moves at the exhaust pile's size: with Cards at 3 and 2 exhausted cards,
            // both are moved.
            int toDrawPileCount = Math.Min(this.DynamicVars.Cards.IntValue, cardsInExhaust.Count);
            for (int i = 0; i < toDrawPileCount; i++)
            {
                var cardModel = Owner.RunState.Rng.CombatCardSelection.NextItem(cardsInExhaust);
                if (cardModel != null)
                {
                    // Taking each pick out of the snapshot stops the same card from being chosen
                    // twice.
                    cardsInExhaust.Remove(cardModel);
                    await CardPileCmd.Add(cardModel, PileType.Draw);
                }
            }
        }
        
        private static IEnumerable<CardModel> GetStatuses(Player owner)
        {
            // The Pile! assertion means every card the owner holds in combat is expected to sit in
            // some pile when this runs.
            return from c in owner.PlayerCombatState.AllCards
                where c.Type == CardType.Status && c.Pile!.Type != PileType.Exhaust
                select c;
        }

        protected override void OnUpgrade()
        {
            DynamicVars.Cards.UpgradeValueBy(2);
        }
    }
}
