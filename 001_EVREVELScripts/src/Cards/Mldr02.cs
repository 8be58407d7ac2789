/*
 * A rare, two-cost, multiplayer-only skill card played on another player. The caster takes 3
 * stacks of Mlyq, the target's player gains energy, and with a 50 in 100 chance the target also
 * receives 8 stacks of Mlmd. Targeting the caster returns before any effect. The energy amount
 * lives in a field that OnUpgrade raises and copies into the Energy dynamic var, and each upgrade
 * also lowers the energy cost toward zero.
 */
using System;
using System.Collections.Generic;
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Saves.Runs;
using EVREVEL.Scripts.DynamicVars;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using System.Threading.Tasks;

namespace EVREVEL.Scripts.Cards
{
    [RegisterCard(typeof(EvrevelCardPool))]
    public class Mldr02 : ModCardTemplate
    {
        private const int energyCost = 2;
        private const CardType type = CardType.Skill;
        private const CardRarity rarity = CardRarity.Rare;
        private const TargetType targetType = TargetType.AnyPlayer;
        private const bool shouldShowInCardLibrary = true;
        private const int SelfCurseGain = 3;
        private const int MlmdAmount = 8;
        private const int MlmdChancePercent = 50;

        /// <summary>
        /// The upgrade cap defaults to one and is persisted through SavedMaxUpgradeLevel.
        /// </summary>
        private int _maxUpgradeLevel = 1;
        /// <summary>
        /// This is the energy granted to the target's player. OnPlay reads this field directly
        /// rather than the Energy var, so both must stay in step.
        /// </summary>
        private int _energyGain = 3;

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

        public override CardMultiplayerConstraint MultiplayerConstraint =>
            CardMultiplayerConstraint.MultiplayerOnly;

        /// <summary>
        /// YqxhVar shows the 3 stacks the caster takes, and EnergyVar is built from the current
        /// value of the energy field.
        /// </summary>
        protected override IEnumerable<DynamicVar> CanonicalVars =>
        [
            new DynamicVar("EVREVEL-MLDR02-MANA-REWARD", 0m).WithSharedTooltip("EVREVEL-MLDR02-EXTRA", "static_hover_tips"),
            new YqxhVar(SelfCurseGain),
            new EnergyVar(_energyGain),
        ];

        public override IEnumerable<CardKeyword> CanonicalKeywords => [MyKeywords.Yqtx];

        /// <summary>
        /// No condition is added beyond the base check.
        /// </summary>
        protected override bool IsPlayable =>
            base.IsPlayable && true;

        public override CardAssetProfile AssetProfile => new(
            PortraitPath: "res://EVREVEL/ui/cards/mldr02.png",
            FramePortraitPath: GetFramePathByType());

        private string GetFramePathByType()
        {
            return type switch
            {
                CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
                CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
                CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
                _ => "res://EVREVEL/ui/kakuang/attack.png",
            };
        }

        protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
        [
            HoverTipFactory.FromPower<Mlmd>()
        ];

        public Mldr02()
            : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
        {
        }

        /// <summary>
        /// The same sound file as the healing card is played through a node that frees itself when
        /// finished.
        /// </summary>
        private void PlayCastSound()
        {
            AudioStreamMP3? sfx = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mlheal.mp3");
            if (sfx != null)
            {
                AudioStreamPlayer player = new AudioStreamPlayer();
                player.Stream = sfx;
                player.Finished += () => player.QueueFree();
                NCombatRoom.Instance?.AddChildSafely(player);
                player.Play();
            }
        }

        protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
        {
            ArgumentNullException.ThrowIfNull(cardPlay.Target, nameof(cardPlay.Target));
            MegaCrit.Sts2.Core.Entities.Creatures.Creature target = cardPlay.Target;
            bool isSelf = target == Owner.Creature;

            // Choosing oneself ends the play here, before the animation, the self-applied stacks
            // or the energy.
            if (isSelf)
                return;

            await CreatureCmd.TriggerAnim(Owner.Creature, "cast", Owner.Character.CastAnimDelay);

            PlayCastSound();

            NCreature? targetNode = NCombatRoom.Instance?.GetCreatureNode(target);
            if (targetNode != null)
            {
                NGaseousImpactVfx? blueVfx = NGaseousImpactVfx.Create(targetNode.VfxSpawnPosition, new Color("4488ff"));
                NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(blueVfx);
            }

            // These stacks land on the caster before the Player check below, so even a target
            // without a Player still costs the caster them.
            await PowerCmd.Apply<Mlyq>(choiceContext, Owner.Creature, SelfCurseGain, Owner.Creature, this);

            // Energy can only go to a creature tied to a player. Without one, both the energy
            // grant and the Mlmd roll are skipped.
            if (target.Player == null)
                return;
            await PlayerCmd.GainEnergy(_energyGain, target.Player);

            var rng = Owner.RunState.Rng.CombatCardGeneration;
            // NextInt(100) gives 0 to 99 from the run's combat card generation stream, and 0 to 49
            // pass, a 50 in 100 chance.
            bool triggerMlmd = rng.NextInt(100) < MlmdChancePercent;

            if (triggerMlmd)
            {
                await PowerCmd.Apply<Mlmd>(choiceContext, target, MlmdAmount, Owner.Creature, this);

                if (targetNode != null)
                {
                    NGaseousImpactVfx? purpleVfx = NGaseousImpactVfx.Create(targetNode.VfxSpawnPosition, new Color("aa44ff"));
                    NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(purpleVfx);
                }
            }
        }

        // 升级时扣除1费（最低归零），并增加能量获得
        protected override void OnUpgrade()
        {
            // 扣除1费（最低不会低于0）
            if (EnergyCost.Canonical > 0)
            {
                // Starting from 2, successive upgrades bring the cost to 1, then 0, and it then
                // stays at 0. Energy gain runs 3, 5, 7, and the Energy var is overwritten each
                // time so the text matches what OnPlay grants.
                EnergyCost.UpgradeBy(-1);
            }

            // 增加能量获得（每次升级+2）
            _energyGain += 2;
            // 更新动态变量的基础值
            DynamicVars.Energy.BaseValue = _energyGain;
        }
    }
}
