/*
 * A rare, two-cost, multiplayer-only skill card that spends 30 gold to heal a chosen player by a
 * percentage of their max HP. If that heal leaves the target at or above their earlier max HP, it
 * also grants extra max HP. When the target is another player, there is a 25 in 100 chance to
 * apply 7 poison. The heal percentage and the max-HP bonus come from dynamic vars that OnUpgrade
 * raises, so the card text and the play result change together.
 */
using System;
using System.Collections.Generic;
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Gold;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.Nodes;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Saves.Runs;
using EVREVEL.Scripts.DynamicVars;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using MegaCrit.Sts2.Core.Entities.Creatures;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using System.Threading.Tasks;

namespace EVREVEL.Scripts.Cards
{
    [RegisterCard(typeof(EvrevelCardPool))]
    public class Mldr01 : ModCardTemplate
    {
        private const int energyCost = 2;
        private const CardType type = CardType.Skill;
        private const CardRarity rarity = CardRarity.Rare;
        private const TargetType targetType = TargetType.AnyPlayer;
        private const bool shouldShowInCardLibrary = true;
        private const int GoldCost = 30;
        private const int PoisonAmount = 7;
        private const int PoisonChancePercent = 25;

        /// <summary>
        /// The upgrade cap defaults to one. It backs both MaxUpgradeLevel and the saved property,
        /// so a value set through SetMaxUpgradeLevel is what gets saved and restored.
        /// </summary>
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

        public override CardMultiplayerConstraint MultiplayerConstraint =>
            CardMultiplayerConstraint.MultiplayerOnly;

        /// <summary>
        /// The first var holds zero and only carries a shared tooltip. OnPlay reads the Bsjs var,
        /// which starts at 25, as the heal percentage rather than as the poison chance. MaxHpGain
        /// starts at 3.
        /// </summary>
        protected override IEnumerable<DynamicVar> CanonicalVars =>
        [
            new DynamicVar("EVREVEL-MLDR01-MANA-REWARD", 0m).WithSharedTooltip("EVREVEL-MLDR01-EXTRA", "static_hover_tips"),
            new GoldVar(GoldCost),
            new BsjsVar(PoisonChancePercent),
            new IntVar("MaxHpGain", 3),
        ];

        public override IEnumerable<CardKeyword> CanonicalKeywords => [MyKeywords.Yqtx];

        /// <summary>
        /// While the owner holds less than 30 gold, the card cannot be played. OnPlay repeats this
        /// test and returns before any effect or gold loss.
        /// </summary>
        protected override bool IsPlayable =>
            base.IsPlayable && Owner.Gold >= GoldCost;

        public override CardAssetProfile AssetProfile => new(
            PortraitPath: "res://EVREVEL/ui/cards/mldr01.png",
            FramePortraitPath: GetFramePathByType());

        /// <summary>
        /// Since type is the constant Skill, this returns the skill frame; the other arms only
        /// apply if that constant changes.
        /// </summary>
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

        public Mldr01()
            : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
        {
        }

        /// <summary>
        /// The sound is loaded on every call and played through a new player node that frees itself
        /// when playback finishes. If loading returns null, nothing plays.
        /// </summary>
        private void PlayHealSound()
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
            Creature target = cardPlay.Target;
            bool isSelf = target == Owner.Creature;

            // 金币不足无法打出
            if (Owner.Gold < GoldCost)
                return;

            // 记录实际卡牌值
            decimal maxHp = target.MaxHp;
            // Max HP was captured before any effect, so the heal size and the full-health test
            // both use the pre-play value. The poison roll uses its constant rather than the Bsjs
            // var, so upgrading changes only the heal.
            int healPercent = (int)DynamicVars["EVREVEL-Bsjs"].BaseValue;
            int maxHpGainAmount = (int)DynamicVars["MaxHpGain"].BaseValue;

            // 播放施法动画
            await CreatureCmd.TriggerAnim(Owner.Creature, "cast", Owner.Character.CastAnimDelay);

            // 治疗特效（自己和敌人都播放）
            NCreature? targetNode = NCombatRoom.Instance?.GetCreatureNode(target);
            if (targetNode != null)
            {
                NGaseousImpactVfx? healVfx = NGaseousImpactVfx.Create(targetNode.VfxSpawnPosition, new Color("44ff44"));
                NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(healVfx);
            }

            // 治疗音效
            PlayHealSound();

            // ===== 效果1：治疗 =====
            await PlayerCmd.LoseGold(GoldCost, Owner, GoldLossType.Spent);
            // The heal rounds up. At 70 max HP and 25 percent, 70 × 0.25 = 17.5, which heals 18;
            // at 35 percent after an upgrade, 24.5 heals 25.
            int healAmount = (int)Math.Ceiling(maxHp * ((decimal)healPercent / 100m));
            await CreatureCmd.Heal(target, healAmount, true);
            decimal hpAfterHeal = target.CurrentHp;
            // The test compares against the captured max HP, so the bonus also fires for a target
            // that was already at full health before the heal.
            bool shouldTriggerMaxHp = hpAfterHeal >= maxHp;
            if (shouldTriggerMaxHp)
            {
                await CreatureCmd.GainMaxHp(target, maxHpGainAmount);
                if (targetNode != null)
                {
                    NGaseousImpactVfx? greenVfx = NGaseousImpactVfx.Create(targetNode.VfxSpawnPosition, new Color("44ff44"));
                    NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(greenVfx);
                }
            }

            // ===== 效果2：施加中毒（25%概率，对自己免疫）=====
            if (!isSelf)
            {
                var rng = Owner.RunState.Rng.CombatCardGeneration;
                // NextInt(100) yields 0 to 99 from the run's combat card generation stream, and 0
                // to 24 pass, a 25 in 100 chance.
                if (rng.NextInt(100) < PoisonChancePercent)
                {
                    // 正常添加中毒
                    await PowerCmd.Apply<PoisonPower>(choiceContext, target, PoisonAmount, Owner.Creature, this);

                    // 添加中毒图标特效
                    NPoisonImpactVfx? poisonVfx = NPoisonImpactVfx.Create(target);
                    if (poisonVfx != null)
                    {
                        NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(poisonVfx);
                    }
                }
            }
        }

        /// <summary>
        /// Each upgrade adds 10 to the heal percentage and 2 to the max-HP bonus, so one upgrade
        /// moves 25 to 35 and 3 to 5.
        /// </summary>
        protected override void OnUpgrade()
        {
            DynamicVars["EVREVEL-Bsjs"].UpgradeValueBy(10m);
            DynamicVars["MaxHpGain"].UpgradeValueBy(2m);
        }
    }
}
