/*
 * A two-cost uncommon Skill that adds Mlyq to its owner without letting the stack pass 6, and sets
 * Mlmmtz to a target amount that depends on whether the card is upgraded. The target is 50 before
 * upgrade and 30 after. OnUpgrade writes the upgraded number into the Bsjs dynamic var so the card
 * text matches what GetTargetMlmmtzAmount returns. A cast animation plays first, followed by a
 * pink gaseous impact effect when the owner's creature node can be found, and only then do the
 * powers change.
 */
using Godot;
using EVREVEL.Scripts.DynamicVars;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Timeline;
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Nodes.Vfx.Backgrounds;
using MegaCrit.Sts2.Core.Saves.Runs;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using System.Collections.Generic;
using System.Threading.Tasks;
using static STS2RitsuLib.Scaffolding.Content.ModelArt;

namespace EVREVEL.Scripts.Cards
{
    [RegisterCard(typeof(EvrevelCardPool))]
    public class Mlzbac : ModCardTemplate
    {
        private const int energyCost = 2;
        private const CardType type = CardType.Skill;
        private const CardRarity rarity = CardRarity.Uncommon;
        private const TargetType targetType = TargetType.Self;
        private const bool shouldShowInCardLibrary = true;

        /// <summary>
        /// Amount of Mlyq added per play before the MaxCurseAmount cap trims it.
        /// </summary>
        private const int MlyqIncrease = 3;
        private const int MaxCurseAmount = 6;
        private const int BaseMlmmtzAmount = 50;
        private const int UpgradedMlmmtzAmount = 30;

        private int _maxUpgradeLevel = 1;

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

        protected override IEnumerable<DynamicVar> CanonicalVars => new DynamicVar[]
        {
            new YqxhVar(MlyqIncrease),
            new BsjsVar(BaseMlmmtzAmount)
        };

        public override IEnumerable<CardKeyword> CanonicalKeywords =>
        [
            MyKeywords.Yqtx
        ];

        /// <summary>
        /// Adds no condition of its own; playability is whatever the base template decides.
        /// </summary>
        protected override bool IsPlayable => base.IsPlayable;

        public override CardAssetProfile AssetProfile => new(
            "res://EVREVEL/ui/cards/mlzbac.png", FramePath: GetFramePathByType());

        private string GetFramePathByType()
        {
            CardType cardType = CardType.Skill;
            return cardType switch
            {
                CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
                CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
                CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
                _ => CustomFramePath ?? string.Empty
            };
        }

        protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
        [
            HoverTipFactory.FromPower<Mlmmtz>()
        ];

        public Mlzbac() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary) { }

        private int GetTargetMlmmtzAmount()
        {
            // Reads the upgrade state at play time, so an upgraded copy targets 30 even though the
            // constant 50 is what seeds the Bsjs var.
            return IsUpgraded ? UpgradedMlmmtzAmount : BaseMlmmtzAmount;
        }

        protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
        {
            await CreatureCmd.TriggerAnim(Owner.Creature, "yqact", Owner.Character.CastAnimDelay);

            var creatureNode = NCombatRoom.Instance?.GetCreatureNode(Owner.Creature);
            // If there is no combat room or creature node, the visual effect is skipped; the power
            // changes below still happen.
            if (creatureNode != null)
            {
                var vfx = NGaseousImpactVfx.Create(creatureNode.VfxSpawnPosition, new Godot.Color("FF69B4"));
                NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(vfx);
            }

            int currentMlyq = Owner.Creature.GetPowerAmount<Mlyq>();
            int addAmount = MlyqIncrease;
            // Clamps the addition so the total lands on 6 at most. With 5 stacks only 1 is added,
            // while with 2 stacks the full 3 is added, giving 5.
            if (currentMlyq + addAmount > MaxCurseAmount)
            {
                addAmount = MaxCurseAmount - currentMlyq;
            }
            // At 6 or more stacks addAmount is zero or negative and nothing is applied, so this
            // card never lowers Mlyq.
            if (addAmount > 0)
            {
                await PowerCmd.Apply<Mlyq>(
                    choiceContext,
                    Owner.Creature,
                    addAmount,
                    Owner.Creature,
                    this
                );
            }

            // When the current amount is above 0 but not above the target, neither branch below
            // runs and Mlmmtz stays as it is. For example, 20 stacks with a target of 30 stays at
            // 20.
            int currentMlmmtz = Owner.Creature.GetPowerAmount<Mlmmtz>();
            int targetMlmmtz = GetTargetMlmmtzAmount();
            // With no Mlmmtz yet, the target amount is applied directly.
            if (currentMlmmtz == 0)
            {
                await PowerCmd.Apply<Mlmmtz>(
                    choiceContext,
                    Owner.Creature,
                    targetMlmmtz,
                    Owner.Creature,
                    this
                );
            }
            else if (currentMlmmtz > targetMlmmtz)
            {
                // Above the target, the current stacks are first cancelled by applying their
                // negative, which leaves 0, and then the target is applied. For an upgraded play
                // with 50 stacks this applies -50 and then 30, ending at 30.
                int removeAmount = -currentMlmmtz;
                await PowerCmd.Apply<Mlmmtz>(
                    choiceContext,
                    Owner.Creature,
                    removeAmount,
                    Owner.Creature,
                    this
                );
                await PowerCmd.Apply<Mlmmtz>(
                    choiceContext,
                    Owner.Creature,
                    targetMlmmtz,
                    Owner.Creature,
                    this
                );
            }
        }

        protected override void OnUpgrade()
        {
            // Keeps the displayed Bsjs value in step with GetTargetMlmmtzAmount, which switches to
            // 30 by itself through IsUpgraded.
            DynamicVars["EVREVEL-Bsjs"].BaseValue = UpgradedMlmmtzAmount;
        }
    }
}
