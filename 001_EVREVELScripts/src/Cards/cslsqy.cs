/*
 * Defines a free uncommon skill that targets its owner. Playing it applies one stack of
 * Cslsqypower to the owner's creature, and upgrading only adds Retain. Its hover tips show both
 * Mlyq and Cslsqypower, and it has no dynamic vars and no canonical keywords. The upgrade cap is a
 * saved field shared with MaxUpgradeLevel and SetMaxUpgradeLevel.
 */
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Timeline;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Pools;
using System.Collections.Generic;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Combat.SecondaryResources;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Localization;
using STS2RitsuLib.Scaffolding.Content;
using STS2RitsuLib.Utils;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Saves.Runs;

namespace EVREVEL.Scripts.Cards
{
    [RegisterCard(typeof(EvrevelCardPool))]
    public class Cslsqy : ModCardTemplate
    {
        private const int energyCost = 0;
        private const CardType type = CardType.Skill;
        private const CardRarity rarity = CardRarity.Uncommon;
        private const TargetType targetType = TargetType.Self;
        private const bool shouldShowInCardLibrary = true;

        /// <summary>
        /// Exposed via SavedMaxUpgradeLevel with [SavedProperty], so a cap raised through
        /// SetMaxUpgradeLevel is kept with the card.
        /// </summary>
        private int _maxUpgradeLevel = 1;
        /// <summary>
        /// The stack count stays the same after upgrading; the upgrade changes keywords, not
        /// amounts.
        /// </summary>
        private const int ApplyAmount = 1;

        [SavedProperty]
        public int SavedMaxUpgradeLevel
        {
            get => _maxUpgradeLevel;
            set => _maxUpgradeLevel = value;
        }
        public override int MaxUpgradeLevel => _maxUpgradeLevel;
        public void SetMaxUpgradeLevel(int value)
        {
            _maxUpgradeLevel = value;
        }
        public override IEnumerable<CardKeyword> CanonicalKeywords => [];
        protected override IEnumerable<DynamicVar> CanonicalVars => [];
        /// <summary>
        /// Mlyq is listed alongside the applied power, so its tip is shown even though this card
        /// never applies Mlyq itself.
        /// </summary>
        protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
    [
        HoverTipFactory.FromPower<Mlyq>(),
        HoverTipFactory.FromPower<Cslsqypower>()
    ];
        /// <summary>
        /// A null overlay path means no overlay scene is attached, unlike the Cspy-keyword cards
        /// that use cspy.tscn.
        /// </summary>
        public override CardAssetProfile AssetProfile => new(
            PortraitPath: "res://EVREVEL/ui/cards/cslsqy.png",
            FramePath: GetFramePathByType(),
            OverlayScenePath: null
        );
        /// <summary>
        /// With type fixed to Skill, this always returns the skill frame.
        /// </summary>
        private string GetFramePathByType()
        {
            return type switch
            {
                CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
                CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
                CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
                _ => "res://EVREVEL/ui/kakuang/default.png"
            };
        }
        public Cslsqy()
            : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
        {
        }
        protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
        {
            await PowerCmd.Apply<Cslsqypower>(
                choiceContext,
                new[] { Owner.Creature },  // 作为目标数组
                ApplyAmount,  // 层数
                Owner.Creature,  // 施加者
                this);  // 来源卡牌
        }
        protected override void OnUpgrade()
        {
            // Each upgrade call adds Retain; with the default cap of 1 it is applied once.
            AddKeyword(CardKeyword.Retain);
        }
    }
}
