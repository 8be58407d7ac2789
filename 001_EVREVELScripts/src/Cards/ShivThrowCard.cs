/*
 * Defines a rare three-cost attack card that hits one enemy for a base amount plus a bonus that
 * grows with the target's Mllxnl stacks, then removes those stacks. OnPlay reads the stacks before
 * the hit, and whether any exist decides which extra visuals play. It strips the target's block
 * before the attack and gives it back afterward if the target survives. Upgrades raise the base
 * damage and lower the cost. The upgrade cap lives in one field, exposed both as a saved property
 * and through a setter.
 */
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.ValueProps;
using MegaCrit.Sts2.Core.Saves.Runs;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;

using EVREVEL.Scripts.Powers;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Timeline;

namespace EVREVEL.Scripts.Cards
{
    [RegisterCard(typeof(EvrevelCardPool))]
    [RequireEpoch(typeof(EVREVELAct2Epoch))]
    public class ShivThrowCard : ModCardTemplate
    {
        private const int energyCost = 3;
        private const CardType type = CardType.Attack;
        private const CardRarity rarity = CardRarity.Rare;
        private const TargetType targetType = TargetType.AnyEnemy;
        private const bool shouldShowInCardLibrary = true;
        private const int BaseDamage = 22;

        [SavedProperty]
        public int SavedMaxUpgradeLevel
        {
            get => _maxUpgradeLevel;
            set => _maxUpgradeLevel = value;
        }

        public override int MaxUpgradeLevel => _maxUpgradeLevel;
        public void SetMaxUpgradeLevel(int value) => _maxUpgradeLevel = value;

        protected override IEnumerable<DynamicVar> CanonicalVars =>
        [
            new CalculationBaseVar(BaseDamage),
            new ExtraDamageVar(1m),
            new CalculatedDamageVar(ValueProp.Unblockable | ValueProp.Move)
                .WithMultiplier((_, target) =>
                {
                    // With no target the multiplier is zero, so only the base part of the damage
                    // applies.
                    if (target == null) return 0m;
                    var power = target.GetPower<Mllxnl>();
                    int n = power?.Amount ?? 0;
                    // Triangular number of the stacks: 4 stacks give 4*5/2 = 10, and a missing
                    // power gives 0. Since n*(n+1) is always even, the integer division loses
                    // nothing.
                    return (decimal)(n * (n + 1) / 2);
                })
        ];
        public override IEnumerable<CardKeyword> CanonicalKeywords => [EVREVEL.Scripts.Keywords.MyKeywords.Mlfl];

        public override CardAssetProfile AssetProfile => new(
            PortraitPath: "res://EVREVEL/ui/cards/mlqzzs.png",
            FramePath: GetFramePathByType(),
            FramePortraitPath: null
        );

        /// <summary>根据卡牌类型返回对应的边框路径</summary>
        private string GetFramePathByType()
        {
            return type switch
            {
                CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
                _ => "res://EVREVEL/ui/kakuang/attack.png"
            };
        }

        /// <summary>
        /// Starts at 1, so unless SetMaxUpgradeLevel or a loaded save changes it, the card upgrades
        /// once.
        /// </summary>
        private int _maxUpgradeLevel = 1;

        public ShivThrowCard()
            : base(
                energyCost, type, rarity, targetType, shouldShowInCardLibrary
            )
        {
        }

        private void PlayAttackSound()
{
    var audioStream = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mlqzzs.mp3");
    if (audioStream != null)
    {
        var player = new AudioStreamPlayer();
        player.Stream = audioStream;
        // The player frees itself when the clip finishes, so each play creates and disposes one
        // node.
        player.Finished += () => player.QueueFree();
        NCombatRoom.Instance?.AddChildSafely(player);
        player.Play();
    }
}

        public override async Task OnEnqueuePlayVfx(Creature target)
        {
            // Runs when the play is queued, not when it resolves, and triggers the owner's attack
            // animation using the character's cast delay.
            await CreatureCmd.TriggerAnim(Owner.Creature, "attack", Owner.Character.CastAnimDelay);
        }

        protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
        {
            // The card targets any enemy, so a missing target throws before any sound, visual or
            // damage happens.
            ArgumentNullException.ThrowIfNull(cardPlay.Target, "cardPlay.Target");
            var target = cardPlay.Target;

            // Block is recorded here so it can be removed before the hit and restored in the same
            // amount afterward.
            bool hasBlock = target.Block > 0;
            int oldBlock = target.Block;

            // 播放攻击音效
            PlayAttackSound();

            // Stacks are read before damage because the power is removed at the end. The visual
            // branches below depend on whether any stacks were present at the start.
            var power = target.GetPower<Mllxnl>();
            int stackCount = power?.Amount ?? 0;
            bool hadStacks = stackCount > 0;

            // === 快刀特效 ===
            var shivVfx = NShivThrowVfx.Create(
                Owner.Creature,
                target,
                new Godot.Color("ff4444")
            );
            if (shivVfx != null)
            {
                // Doubles the default size of the thrown-blade visual; skipped if creation
                // returned nothing.
                shivVfx.Scale = new Godot.Vector2(2.0f, 2.0f);
            }
            NCombatRoom.Instance?.CombatVfxContainer?.AddChildSafely(shivVfx);

            // === 凌迟特效 ===
            if (hadStacks)
            {
                // 1. 凌迟黑暗暗角
                var vignetteVfx = NSmokyVignetteVfx.Create(new Godot.Color("ff4444"), new Godot.Color("ff4444"));
                if (vignetteVfx != null)
                    NRun.Instance?.GlobalUi?.AddChildSafely(vignetteVfx);

                // 2. 气体冲击
                var creatureNode = NCombatRoom.Instance?.GetCreatureNode(target);
                if (creatureNode != null)
                {
                    var gaseousVfx = NGaseousImpactVfx.Create(creatureNode.VfxSpawnPosition, new Godot.Color("ff4444"));
                    NCombatRoom.Instance?.CombatVfxContainer?.AddChildSafely(gaseousVfx);
                }

                // 3. 天降陨石火焰魔弹
                VfxCmd.PlayOnCreatureCenter(target, "vfx/missile/vfx_missile_sky_flare");
            }

            // 先清零格挡
            if (hasBlock)
            {
                // Removing all block first means the attack meets none. With 12 block, all 12 is
                // lost here and regained after the hit.
                await CreatureCmd.LoseBlock(choiceContext, target, oldBlock, null);
            }

            // 对目标造成伤害
            await DamageCmd.Attack(DynamicVars.CalculatedDamage)
                .FromCard(this, cardPlay)
                .Targeting(target)
                .WithHitFx("vfx/vfx_attack_slash", "ff4444")  // 红色快刀划击 VFX
                .Execute(choiceContext);

            // 恢复格挡
            if (hasBlock && target.IsAlive)
            {
                // Only a target that survived gets its block back, in the exact recorded amount
                // and flagged Unpowered.
                await CreatureCmd.GainBlock(target, oldBlock, ValueProp.Unpowered, cardPlay, false);
            }

            // === 凌迟命中特效 ===
            if (hadStacks && target.IsAlive)
            {
                var impactHost = NCombatRoom.Instance?.GetCreatureNode(target);
                if (impactHost != null)
                {
                    var impactVfx = NSplashVfx.Create(impactHost.VfxSpawnPosition, new Godot.Color("ff4444"));
                    NCombatRoom.Instance?.CombatVfxContainer?.AddChildSafely(impactVfx);
                }
            }
            // Uses the reference captured before the attack and removes it only while it still has
            // stacks, so the bonus consumes them once per play.
            if (power != null && power.Amount > 0)
            {
                await PowerCmd.Remove(power);
            }
        }

        protected override void OnUpgrade()
        {
            // Base damage rises from 22 to 30.
            DynamicVars.CalculationBase.UpgradeValueBy(8m);
            // Cost drops by one, from 3 to 2. The guard keeps a zero-cost card from going
            // negative.
            if (EnergyCost.Canonical > 0)
            {
                EnergyCost.UpgradeBy(-1);
            }
        }
    }
}
