/*
 * Defines a 2-cost uncommon attack that deals base damage plus a bonus for each stack of the
 * owner's Mlyq power it consumes, then removes those stacks. The number of stacks used is capped
 * by the ConsumeCount variable unless the owner has the Mlwqjp relic, which raises the cap to all
 * current stacks. The same rule is written both in the damage preview multiplier and in OnPlay, so
 * the two must change together. Upgrades raise the base, the per-stack bonus and the cap, and the
 * upgrade limit itself is a saved value that can be set from outside.
 */
using System.Collections.Generic;
using Godot;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Relics;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Localization.Formatters;
using MegaCrit.Sts2.Core.Localization.Macros;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.Nodes;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Nodes.Vfx.Backgrounds;
using MegaCrit.Sts2.Core.Saves.Runs;
using MegaCrit.Sts2.Core.ValueProps;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using STS2RitsuLib.Scaffolding.GodotNodes.Attributes;
using STS2RitsuLib.Scaffolding.GodotNodes.Interfaces;
using STS2RitsuLib.Templates;

namespace EVREVEL.Scripts.Cards
{
    [RegisterCard(typeof(EvrevelCardPool))]
    public class Mlwqdj : ModCardTemplate
    {
        private const int energyCost = 2;
        private const CardType type = CardType.Attack;
        private const CardRarity rarity = CardRarity.Uncommon;
        private const TargetType targetType = TargetType.AnyEnemy;
        private const bool shouldShowInCardLibrary = true;

        /// <summary>
        /// The limit is persisted with the card so that a value set through SetMaxUpgradeLevel
        /// survives save and load. MaxUpgradeLevel reads the same backing field.
        /// </summary>
        [SavedProperty]
        public int SavedMaxUpgradeLevel
        {
            get => _maxUpgradeLevel;
            set => _maxUpgradeLevel = value;
        }
        public override int MaxUpgradeLevel => _maxUpgradeLevel;

        public void SetMaxUpgradeLevel(int value) => _maxUpgradeLevel = value;

        /// <summary>
        /// Starting values are one upgrade allowed, 12 base damage, 4 extra per consumed Mlyq
        /// stack, and at most 4 stacks consumed without the relic. OnUpgrade changes these and
        /// copies them into the dynamic variables.
        /// </summary>
        private int _maxUpgradeLevel = 1;
        private int _baseDamage = 12;    
        private int _extraPerCurse = 4;
        private int _maxConsume = 4;     

        protected override IEnumerable<DynamicVar> CanonicalVars =>
        [
            new CalculationBaseVar((decimal)_baseDamage),
            new ExtraDamageVar((decimal)_extraPerCurse),
            new IntVar("ConsumeCount", _maxConsume),
            new CalculatedDamageVar(ValueProp.Move)
                .WithMultiplier((card, target) =>
                {
                    // Returns the number of Mlyq stacks a play would consume right now. It returns
                    // 0 when the card has no owner creature.
                    var owner = card.Owner?.Creature;
                    if (owner == null) return 0m;
                    int mlyqAmount = owner.GetPowerAmount<Mlyq>();
                    bool hasRelic = card.Owner?.GetRelic<Mlwqjp>() != null;
                    int maxConsume;
                    if (hasRelic)
                        maxConsume = mlyqAmount;
                    else
                    {
                        // Falls back to 4 if the ConsumeCount variable is missing; otherwise it
                        // uses that variable's current base value, which an upgrade raises to 6.
                        maxConsume = 4;
                        if (card.DynamicVars.TryGetValue("ConsumeCount", out var v))
                            maxConsume = (int)v.BaseValue;
                    }
                    // Example: with 6 stacks and no relic, min(6, 4) = 4. With the relic the cap
                    // equals the stack count, so all 6 are used.
                    int actualConsume = Math.Min(mlyqAmount, maxConsume);
                    return actualConsume;
                })
        ];

        public override IEnumerable<CardKeyword> CanonicalKeywords => [MyKeywords.Mlfl];

        public Mlwqdj() 
            : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
        {
        }

        public override CardAssetProfile AssetProfile => new(
            PortraitPath: "res://EVREVEL/ui/cards/mlwqdj.png",
            FramePath: GetFramePathByType()
        );

        /// <summary>
        /// Both switch arms return the same attack frame path.
        /// </summary>
        private string GetFramePathByType()
        {
            const string framePath = "res://EVREVEL/ui/kakuang/";
            return type switch
            { CardType.Attack => framePath + "attack.png", 
                _ => framePath + "attack.png"              };
        }


        private bool HasMlwqjpRelic()
        {
            var relic = Owner.GetRelic<Mlwqjp>();
            return relic != null;
        }

        /// <summary>
        /// Plays a one-shot MP3 whose player node frees itself when playback finishes. The node is
        /// attached to the combat room when one exists.
        /// </summary>
        private void PlayAttackSound()
        {
            var sound = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mldjlx.mp3");
            if (sound != null)
            {
                var player = new AudioStreamPlayer();
                player.Stream = sound;
                player.Finished += () => player.QueueFree();
                NCombatRoom.Instance?.AddChildSafely(player);
                player.Play();
            }
        }

        protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
        {
            // The card targets a chosen enemy, so a missing target throws before any sound, damage
            // or stack change happens.
            ArgumentNullException.ThrowIfNull(cardPlay.Target, nameof(cardPlay.Target));
            var target = cardPlay.Target;

            int mlyqAmount = Owner.Creature.GetPowerAmount<Mlyq>();
            bool hasRelic = HasMlwqjpRelic();
            int consumeTarget;
            if (hasRelic)
                consumeTarget = mlyqAmount;
            else
                consumeTarget = (int)DynamicVars["ConsumeCount"].BaseValue;

            // Uses the same cap rule as the preview multiplier. Stacks are read before the attack,
            // so damage uses the count held at play time.
            int consumeAmount = Math.Min(mlyqAmount, consumeTarget);
            int dmgBase = (int)DynamicVars.CalculationBase.BaseValue;
            int extraPerCurse = (int)DynamicVars.ExtraDamage.BaseValue;
            // Example: unupgraded, with 6 Mlyq and no relic, gives 12 + 4 × 4 = 28. Upgraded, with
            // 10 stacks and the relic, gives 16 + 5 × 10 = 66.
            int finalDamage = dmgBase + extraPerCurse * consumeAmount;

            PlayAttackSound();
            // The shiv throw effect is tinted with the hit color and scaled by 1.2. It is skipped
            // if creation returns null.
            var shivVfx = NShivThrowVfx.Create(Owner.Creature, target, new Color("ffaa44"));
            if (shivVfx != null)
            {
                shivVfx.Scale = new Vector2(1.2f, 1.2f);
                NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(shivVfx);
            }

            // 造成伤害
            await DamageCmd.Attack(finalDamage)
                .FromCard(this, cardPlay)
                .Targeting(target)
                .WithHitFx("vfx/vfx_attack_slash", "ffaa44")
                .Execute(choiceContext);
            
                    // Stacks are removed only after the attack resolves, by applying a negative
                    // amount equal to the number counted. When nothing was consumed, the call is
                    // skipped.
                    if (consumeAmount > 0)
            {
                await PowerCmd.Apply<Mlyq>(
                    choiceContext,
                    Owner.Creature, -consumeAmount, Owner.Creature, this);
            }
            
            // The attack animation runs last, after damage and stack removal have both completed.
            await CreatureCmd.TriggerAnim(Owner.Creature, "attack", Owner.Character.CastAnimDelay);
        }

        protected override void OnUpgrade()
        {
            // Each upgrade adds 4 to the base, 1 to the per-stack bonus and 2 to the cap. It
            // writes both the field and the matching dynamic variable, so the preview and OnPlay
            // both read the new numbers.
            _baseDamage += 4;
            DynamicVars.CalculationBase.BaseValue = (decimal)_baseDamage;
            _extraPerCurse += 1;
            DynamicVars.ExtraDamage.BaseValue = (decimal)_extraPerCurse;
            _maxConsume += 2;
            DynamicVars["ConsumeCount"].BaseValue = (decimal)_maxConsume;
        }
    }
}
