/*
 * Defines a zero-energy, self-targeted status card that exhausts, is ethereal, stays out of the
 * card library and is never generated in combat or by modifiers. Playing it first grants the owner
 * 2 mana and then applies 3 Mlyq to the owner. Each call of its turn-end-in-hand hook applies 1
 * Mlnl1 to the owner.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using EVREVEL.Scripts.DynamicVars;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Cards
{
    [RegisterCard(typeof(EvrevelCardPool))]
    public class Mlcs05ys : ModCardTemplate
    {
        /// <summary>
        /// These five constants go, in this order, to the base constructor below.
        /// </summary>
        private const int energyCost = 0;
        private const CardType type = CardType.Status;
        private const CardRarity rarity = CardRarity.Status;
        private const TargetType targetType = TargetType.Self;
        private const bool shouldShowInCardLibrary = false;
        
        public override int MaxUpgradeLevel => 0;
        public override bool CanBeGeneratedInCombat => false;
        public override bool CanBeGeneratedByModifiers => false;
        /// <summary>
        /// Set true alongside the OnTurnEndInHand override below, which holds the card's only
        /// turn-end work.
        /// </summary>
        public override bool HasTurnEndInHandEffect => true;
        
        /// <summary>
        /// ManaIncrease also builds the MlxhVar in CanonicalVars, so the shown value and the mana
        /// granted stay equal while both read this constant.
        /// </summary>
        private const int ManaIncrease = 2;
        private const int CurseIncrease = 3;
        private const int Mlnl1Increase = 1;

        /// <summary>
        /// Only the mana amount is exposed as a dynamic variable; CurseIncrease and Mlnl1Increase
        /// are used only in code.
        /// </summary>
        protected override IEnumerable<DynamicVar> CanonicalVars =>
        [
            new MlxhVar(ManaIncrease)
        ];

        public override IEnumerable<CardKeyword> CanonicalKeywords => [CardKeyword.Exhaust, CardKeyword.Ethereal];

        /// <summary>
        /// The energy-cost frame paths are null, and the frame background image is reused as the
        /// text banner.
        /// </summary>
        public override CardAssetProfile AssetProfile => new(
            PortraitPath: "res://EVREVEL/ui/cards/mlcs05ys.png",
            PortraitArtPathCanBeNull: null,
            FramePortraitPath: "res://EVREVEL/ui/kakuang/cscfk.png",
            FramePortraitBgPath: "res://EVREVEL/ui/kakuang/cscfkhf.png",
            FrameEnergyCostPath: null,
            FrameEnergyCostAffordablePathCanBeNull: null,
            FrameStarCostPathCanBeNull: null,
            TextBannerPathCanBeNull: "res://EVREVEL/ui/kakuang/cscfkhf.png");

        public Mlcs05ys()
            : base(
                energyCost,
                type,
                rarity,
                targetType,
                shouldShowInCardLibrary)
        {
        }

        /// <summary>
        /// Both steps are awaited in turn, so the Mlyq is applied only after the mana gain
        /// finishes; the owner's creature is both target and source, and the card is passed as the
        /// cause.
        /// </summary>
        protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
        {
            // 获得2点法力
            await ManaConstants.GainMana(Owner, ManaIncrease);
            
            // 自身获得3层「你的曼玗」
            await PowerCmd.Apply<Mlyq>(
                choiceContext,
                Owner.Creature,
                CurseIncrease,
                Owner.Creature,
                this
            );
        }

        /// <summary>
        /// Each call applies Mlnl1Increase (1) to the owner, again with the card as cause.
        /// </summary>
        protected override async Task OnTurnEndInHand(PlayerChoiceContext choiceContext)
        {
            // 回合结束时，增加1层「嗯宁1」
            await PowerCmd.Apply<Mlnl1>(
                choiceContext,
                Owner.Creature,
                Mlnl1Increase,
                Owner.Creature,
                this
            );
        }

        /// <summary>
        /// Left empty, matching MaxUpgradeLevel of 0.
        /// </summary>
        protected override void OnUpgrade()
        {
        }
    }
}
