/*
 * Spiritual_Form is a 3-cost rare power card that plays the owner's cast animation and then
 * applies one stack of Spiritual_Form_Power to its owner. The card itself only starts the power.
 * Upgrading adds Retain and leaves the cost and stack count as they are.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Cards;
using MegaCrit.Sts2.Core.Models.Characters;
using MegaCrit.Sts2.Core.Models.Powers;
using Brinovik.BrinovikCode.Cards.Token;
using Brinovik.BrinovikCode.Extensions;
using Brinovik.BrinovikCode.Powers;

namespace Brinovik.BrinovikCode.Cards.Rare
{
    public class Spiritual_Form : BrinovikCard
    {
        public Spiritual_Form() : base(3, CardType.Power, CardRarity.Rare, TargetType.Self)
        {
        }
        
        public override string PortraitPath => BrinovikCard.CardPortrait("SpiritualForm.png");

        protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
        {
            // The animation is awaited with the character's cast delay before the power is
            // applied, so the visual plays first.
            await CreatureCmd.TriggerAnim(Owner.Creature, "Cast", Owner.Character.CastAnimDelay);
            await PowerCmd.Apply<Spiritual_Form_Power>(choiceContext, this.Owner.Creature, 1, this.Owner.Creature, this);
        }

        protected override void OnUpgrade()
        {
            AddKeyword(CardKeyword.Retain);
        }
    }
}
