/*
 * Synchronous_Acceleration, a 0-cost rare skill that can only be used in multiplayer, puts one
 * AaccelerationBaiSema into a draw pile for every player in the combat. When this card is
 * upgraded, each generated copy is upgraded too. Upgrading changes nothing on this card itself.
 */
using BaseLib.Utils;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Cards;
using MegaCrit.Sts2.Core.Models.Characters;
using Brinovik.BrinovikCode.Cards.Token;
using Brinovik.BrinovikCode.Extensions;

namespace Brinovik.BrinovikCode.Cards.Rare
{
    public class Synchronous_Acceleration : BrinovikCard
    {
        public Synchronous_Acceleration() : base(0, CardType.Skill, CardRarity.Rare, TargetType.Self)
        {
        }
        
        public override CardMultiplayerConstraint MultiplayerConstraint => CardMultiplayerConstraint.MultiplayerOnly;

        public override string PortraitPath => BrinovikCard.CardPortrait("SynchronousAcceleration.png");

        protected override IEnumerable<IHoverTip> ExtraHoverTips => new List<IHoverTip>
        {
            HoverTipFactory.FromCard<AaccelerationBaiSema>()
        };
        
        protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
        {
            await CreatureCmd.TriggerAnim(Owner.Creature, "Cast", Owner.Character.CastAnimDelay);
            var players = this.CombatState.Players;
            foreach (var player in players)
            {
                // Each copy is created for the player being visited, while the add call below is
                // given this card's owner.
                var acceleration = CombatState.CreateCard<AaccelerationBaiSema>(player);
                if (IsUpgraded)
                {
                    // This check is the only effect of upgrading, because OnUpgrade below is
                    // empty.
                    CardCmd.Upgrade(acceleration);
                }
                await CardPileCmd.AddGeneratedCardToCombat(acceleration, PileType.Draw, Owner);
            }
        }

        protected override void OnUpgrade()
        {
        }
    }
}
