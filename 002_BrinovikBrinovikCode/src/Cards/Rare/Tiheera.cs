/*
 * Tiheera is a 1-cost rare power card that plays the owner's cast animation and then applies one
 * stack of Tiheera_Power to its owner. Upgrading adds Innate, and the effect of the card stays the
 * same.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Models.Characters;
using Brinovik.BrinovikCode.Powers;

namespace Brinovik.BrinovikCode.Cards.Rare
{
    public class Tiheera : BrinovikCard
    {
        public Tiheera() : base(1, CardType.Power, CardRarity.Rare, TargetType.Self)
        {
        }
        
        public override string PortraitPath => BrinovikCard.CardPortrait("Tiheera.png");

        protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
        {
            await CreatureCmd.TriggerAnim(Owner.Creature, "Cast", Owner.Character.CastAnimDelay);
            // Applies a single stack whatever the upgrade state.
            await PowerCmd.Apply<Tiheera_Power>(choiceContext, this.Owner.Creature, 1, this.Owner.Creature, this);
        }

        protected override void OnUpgrade()
        {
            AddKeyword(CardKeyword.Innate);
        }
    }
}
