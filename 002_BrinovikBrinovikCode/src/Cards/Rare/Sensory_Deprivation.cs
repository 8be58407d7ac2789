/*
 * Sensory_Deprivation, a 3-cost rare skill with Retain, works in two parts. Before each hand draw,
 * a copy that is not exhausted adds Estrus cards to its owner's hand, one per point of its Cards
 * value. When played, it gathers every Estrus in the draw, hand and discard piles, removes them
 * from combat, and grants that many energy and that many Strength. Upgrading lowers the cost to 2
 * and raises the Estrus added per draw from 1 to 2.
 */
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Cards;
using MegaCrit.Sts2.Core.Models.Characters;
using MegaCrit.Sts2.Core.Models.Monsters;
using MegaCrit.Sts2.Core.Models.Orbs;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.ValueProps;
using Brinovik.BrinovikCode.Cards.Status;
using Brinovik.BrinovikCode.Extensions;


namespace Brinovik.BrinovikCode.Cards.Rare
{
    public class Sensory_Deprivation : BrinovikCard
    {
        public Sensory_Deprivation() : base(3, CardType.Skill, CardRarity.Rare, TargetType.Self)
        {
        }
        
        public override string PortraitPath => BrinovikCard.CardPortrait("SensoryDeprivation.png");
        
        public override IEnumerable<CardKeyword> CanonicalKeywords => [
            CardKeyword.Retain
        ];

        protected override IEnumerable<DynamicVar> CanonicalVars => [new CardsVar(1)];
        
        protected override IEnumerable<IHoverTip> ExtraHoverTips =>
        [
            HoverTipFactory.FromCard<Estrus>(),
            EnergyHoverTip,
            HoverTipFactory.FromPower<StrengthPower>(),
        ];

        protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
        {
            var estrusInDraw = PileType.Draw.GetPile(Owner).Cards.Where(c => c is Estrus).ToList();
            var estrusInHand = PileType.Hand.GetPile(Owner).Cards.Where(c => c is Estrus).ToList();
            var estrusInDiscard = PileType.Discard.GetPile(Owner).Cards.Where(c => c is Estrus).ToList();
            // Estrus in the exhaust pile is not gathered, so it neither leaves combat nor counts
            // toward the reward.
            var allEstrus = estrusInDraw.Concat(estrusInHand).Concat(estrusInDiscard).ToList();
            
            int count = allEstrus.Count;
            if (count > 0)
            {
                foreach (var estrus in allEstrus)
                {
                    await CardPileCmd.RemoveFromCombat(estrus);
                }

                // Energy and Strength both equal the number removed, so three Estrus give 3 energy
                // and 3 Strength; with none, nothing is granted.
                await PlayerCmd.GainEnergy(count, Owner);
                await PowerCmd.Apply<StrengthPower>(choiceContext, this.Owner.Creature, count, this.Owner.Creature, this);
            }
        }

        public override async Task BeforeHandDraw(Player player, PlayerChoiceContext choiceContext, ICombatState combatState)
        {
            // The hook runs for other players' hand draws too, so only the owner's draw generates
            // Estrus.
            if (player != Owner) return;
            // Only an exhausted copy stops generation; a copy in any other pile, or in no pile,
            // keeps adding Estrus.
            if (this.Pile?.Type == PileType.Exhaust) return;

            var count = DynamicVars.Cards.IntValue;
            for (var i = 0; i < count; i++)
            {
                var estrus = CombatState.CreateCard<Estrus>(Owner);
                await CardPileCmd.AddGeneratedCardToCombat(estrus, PileType.Hand, Owner);
            }
        }

        protected override void OnUpgrade()
        {
            EnergyCost.UpgradeBy(-1);
            DynamicVars.Cards.UpgradeValueBy(1);
        }
    }
}
