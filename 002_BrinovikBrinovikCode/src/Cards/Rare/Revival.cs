/*
 * Revival, a 2-cost rare skill, exhausts every card in its owner's hand and then fills the hand
 * with randomly chosen Tarot cards. It gathers every TarotCard prototype from the card database
 * and draws distinct picks with the combat card-generation RNG. Each pick is turned into a combat
 * instance and added to the hand. Upgrading adds Retain and raises the Tarot count from 4 to 5.
 */
using BaseLib.Abstracts;
using BaseLib.Utils;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.DevConsole;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Characters;
using MegaCrit.Sts2.Core.Random;
using Brinovik.BrinovikCode.Extensions;

namespace Brinovik.BrinovikCode.Cards.Rare
{
    public class Revival : BrinovikCard
    {
        public Revival() : base(2, CardType.Skill, CardRarity.Rare, TargetType.Self)
        {
        }
        
        public override string PortraitPath => BrinovikCard.CardPortrait("Revival.png");

        protected override IEnumerable<DynamicVar> CanonicalVars => [new CardsVar(4)];

        protected override IEnumerable<IHoverTip> ExtraHoverTips => new List<IHoverTip>
        {
            HoverTipFactory.FromKeyword(CardKeyword.Exhaust),
            HoverTipFactory.FromKeyword(BrinovikKeyword.Tarot)
        };

        protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
        {
            // The hand is copied into a list first because exhausting changes the hand while the
            // loop is still running over it.
            var exhaustCards = PileType.Hand.GetPile(Owner).Cards.ToList();
            
            foreach (var card in exhaustCards)
            {
                await CardCmd.Exhaust(choiceContext, card);
            }
            
            // Find all Tarot cards in the game
            var allTarotPrototypes = ModelDb.AllCards.Where(card => card is TarotCard).ToList();
            // With no Tarot prototypes registered the card stops here, but the hand has already
            // been exhausted.
            if (allTarotPrototypes.Count == 0) return;

            // Get number of Tarots to generate
            int count = this.DynamicVars.Cards.IntValue;
            
            // Random number generator for card selection
            Rng rng = Owner.RunState.Rng.CombatCardGeneration;
            
            // Create a temporary pool to avoid picking the same card twice
            var tempPool = allTarotPrototypes.ToList();
            // Caps the picks at the pool size, so a request for 4 with only 3 Tarot types yields
            // 3.
            int toTake = Math.Min(count, tempPool.Count);
            
            var selectedPrototypes = new List<CardModel>();
            for (int i = 0; i < toTake; i++)
            {
                var prototype = rng.NextItem(tempPool);
                selectedPrototypes.Add(prototype);
                // Taking each pick out of the pool is what keeps the same Tarot from being chosen
                // twice.
                tempPool.Remove(prototype);
            }
            
            // Create the combat instances of the cards
            foreach (var prototype in selectedPrototypes)
            {
                var card = CombatState.CreateCard(prototype, Owner);
                
                // A null result from CreateCard is skipped rather than added to the hand.
                if (card != null)
                {
                    await CardPileCmd.AddGeneratedCardToCombat(card, PileType.Hand, Owner);
                }
            }
        }

        protected override void OnUpgrade()
        {
            AddKeyword(CardKeyword.Retain);
            DynamicVars.Cards.UpgradeValueBy(1);
        }
    }
}
