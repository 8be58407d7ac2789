/*
 * A basic Defend skill costing 1 energy that plays a cast animation and then gives its owner block
 * from the Block var: 5 at base and 8 after an upgrade. It is tagged Defend and reports that it
 * gains block, and it has no mana cost or keywords.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Saves.Runs;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.Pools;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using EVREVEL.Scripts.Powers;
using Godot;

namespace EVREVEL.Scripts.Cards
{
    [RegisterCard(typeof(EvrevelCardPool))]
    public class Mlfy : ModCardTemplate
    {
        public Mlfy() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
        {
        }

        private const int energyCost = 1;
        private const CardType type = CardType.Skill;
        private const CardRarity rarity = CardRarity.Basic;
        private const TargetType targetType = TargetType.Self;
        private const bool shouldShowInCardLibrary = true;

        // 格挡值
        private int _baseBlock = 5;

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
        private int _maxUpgradeLevel = 1;

        public override bool GainsBlock => true;
        protected override HashSet<CardTag> CanonicalTags => new HashSet<CardTag> { CardTag.Defend };
        /// <summary>
        /// The BlockVar takes _baseBlock as it stands when the vars are built, with the Move value
        /// prop.
        /// </summary>
        protected override IEnumerable<DynamicVar> CanonicalVars => new DynamicVar[]
        {
            new BlockVar(_baseBlock, ValueProp.Move)
        };

        public override CardAssetProfile AssetProfile => new(
            CardImagePath: "res://EVREVEL/ui/cards/mlfy.png",
            FramePath: GetFramePathByType()
        );

        private string GetFramePathByType()
        {
            // type is the constant Skill, so the skill frame is always used.
            return type switch
            {
                CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
                CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
                CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
                _ => "res://EVREVEL/ui/kakuang/skill.png"
            };
        }

        protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
        {
            await CreatureCmd.TriggerAnim(Owner.Creature, "mfpz", Owner.Character.CastAnimDelay);
            // The Block var, not the _baseBlock field, decides the amount gained, and this step
            // runs only after the animation call returns.
            await CreatureCmd.GainBlock(Owner.Creature, DynamicVars.Block, cardPlay, false);
        }

        protected override void OnUpgrade()
        {
            // 升级后基础格挡+3
            _baseBlock += 3;
            // Writes the new value, for example 5 + 3 = 8, into the Block var that OnPlay reads.
            DynamicVars["Block"].BaseValue = _baseBlock;
        }
    }
}
