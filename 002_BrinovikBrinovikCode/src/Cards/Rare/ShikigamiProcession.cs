/*
 * ShikigamiProcession, a 3-cost rare skill, generates six Shikigami_Of_Brinovik tokens. It makes
 * three passes, each adding one token to the hand and one to the draw pile. Each token is upgraded
 * when this card is upgraded, and each addition is previewed, followed by a short wait. Upgrading
 * also lowers the cost to 2.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Nodes.CommonUi;
using Brinovik.BrinovikCode.Cards.Token;

namespace Brinovik.BrinovikCode.Cards.Rare
{
    public class ShikigamiProcession : BrinovikCard
    {
        public ShikigamiProcession() : base(3, CardType.Skill, CardRarity.Rare, TargetType.Self)
        {
        }
        
        public override string PortraitPath => BrinovikCard.CardPortrait("ShikigamiProcession.png");

        protected override IEnumerable<DynamicVar> CanonicalVars => [new CardsVar(3)];

        protected override IEnumerable<IHoverTip> ExtraHoverTips => new List<IHoverTip>
        {
            HoverTipFactory.FromCard<Shikigami_Of_Brinovik>(),
        };

        protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
        {
            // The loop count is a fixed three and does not read the card's Cards value, so
            // changing that value alone does not change how many tokens appear.
            for (var i = 0; i < 3; i++)
            {
                var shikigami = CombatState.CreateCard<Shikigami_Of_Brinovik>(this.Owner);
                if (IsUpgraded)
                {
                    CardCmd.Upgrade([shikigami]);
                }

                var result = await CardPileCmd.AddGeneratedCardToCombat(shikigami, PileType.Hand, Owner);
                // The preview is shown for 1.2 seconds, and the 0.25-second wait that follows
                // spaces out the additions.
                CardCmd.PreviewCardPileAdd(result, showDurationOverride: 1.2F);
                await Cmd.Wait(0.25F);

                var shikigami2 = CombatState.CreateCard<Shikigami_Of_Brinovik>(this.Owner);
                if (IsUpgraded)
                {
                    CardCmd.Upgrade([shikigami2]);
                }

                // The second token of each pass goes to the draw pile instead of the hand,
                // splitting the six tokens evenly between the two piles.
                var result2 = await CardPileCmd.AddGeneratedCardToCombat(shikigami2, PileType.Draw, Owner);
                CardCmd.PreviewCardPileAdd(result2, showDurationOverride: 1.2F);
                await Cmd.Wait(0.25F);
            }
        }

        protected override void OnUpgrade()
        {
            EnergyCost.UpgradeBy(-1);
        }
    }
}
