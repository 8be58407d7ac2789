/*
 * An uncommon two-energy attack on one enemy whose damage is a forecast of that enemy's next move,
 * turned back on it. The forecast adds up the move's attack intents, then scales the total by
 * Weak, Shrink, Vulnerable, HardToKill and Intangible. A percentage multiplier is applied last; it
 * starts at 100 and each upgrade adds 50. The card also has a mana cost of 2, and a computed
 * ManaCost variable reports that cost lowered by the owner's Mlxhtz amount. Playing it runs a cast
 * animation and a sound, then one hit using the forecast damage.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Characters;
using MegaCrit.Sts2.Core.Models.Monsters;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Cards;
using MegaCrit.Sts2.Core.ValueProps;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Combat.SecondaryResources;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.MonsterMoves.Intents;
using MegaCrit.Sts2.Core.Models.Powers;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Keywords;
using MegaCrit.Sts2.Core.Saves.Runs;
using System.Collections.Generic;
using Godot;
using FileAccess = Godot.FileAccess;
using System.Threading.Tasks;
using System;

namespace EVREVEL.Scripts.Cards
{
    [RegisterCard(typeof(EvrevelCardPool))]
    public class Mlxzdj : ModCardTemplate
    {
        private const int energyCost = 2;
        private const CardType type = CardType.Attack;
        private const CardRarity rarity = CardRarity.Uncommon;
        private const TargetType targetType = TargetType.AnyEnemy;
        private const bool shouldShowInCardLibrary = true;
        private const int BaseManaCost = 2;
        /// <summary>
        /// Cap returned by MaxUpgradeLevel; it is read and written through SavedMaxUpgradeLevel,
        /// which carries the SavedProperty attribute, and SetMaxUpgradeLevel can change it.
        /// </summary>
        private int _maxUpgradeLevel = 1;
        /// <summary>
        /// Percentage applied to the forecast damage: 100 passes it through unchanged, and each
        /// OnUpgrade adds 50.
        /// </summary>
        private int _damageMultiplier = 100;
        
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

        /// <summary>
        /// The list is rebuilt on every read, so the Multiplier variable takes whatever
        /// _damageMultiplier holds at that moment.
        /// </summary>
        protected override IEnumerable<DynamicVar> CanonicalVars =>
        [
            new IntVar("Multiplier", _damageMultiplier),
            ModCardVars.Computed("ManaCost", BaseManaCost, (card, _) =>
            {
                var owner = card?.Owner?.Creature;
                var mlxhtzAmount = owner?.GetPowerAmount<Mlxhtz>() ?? 0;
                // With no Mlxhtz the result stays at 2; with 1 stack it gives 1; with 3 stacks
                // Math.Max floors it at 0 instead of -1.
                return mlxhtzAmount > 0 ? Math.Max(0, BaseManaCost - mlxhtzAmount) : BaseManaCost;
            }),
            new CalculationBaseVar(0m),
            new ExtraDamageVar(1m),
            new CalculatedDamageVar(ValueProp.Move)
                .WithMultiplier((card, target) =>
            {
                // Without a target or a card there is no move to read, so the forecast is 0.
                if (target == null) return 0m;
                if (card == null) return 0m;

                var owner = card.Owner?.Creature;
                
                var totalIntentDamage = 0;
                var nextMove = target.Monster?.NextMove;
                if (nextMove != null)
                {
                    foreach (var intent in nextMove.Intents)
                    {
                        // Only attack intents add damage; other intents on the same move are
                        // skipped.
                        if (intent is not AttackIntent attackIntent) continue;
                        
                        var moveDamage = attackIntent.DamageCalc?.Invoke() ?? 0m;
                        // A Repeats value of 0 or less is counted as a single hit.
                        var repeats = attackIntent.Repeats > 0 ? attackIntent.Repeats : 1;
                        var str = target.GetPowerAmount<StrengthPower>();
                        var vigor = target.GetPowerAmount<VigorPower>();
                        var tainted = owner?.GetPowerAmount<TaintedPower>() ?? 0;
                        
                        // Example: base 6 with Strength 2 and 3 repeats gives (6+2)*3 = 24; each
                        // intent's total is truncated to an int before it is added.
                        var singleDamage = moveDamage + str + vigor + tainted;
                        totalIntentDamage += (int)(singleDamage * repeats);
                    }
                }
                
                var predictedDamage = (decimal)totalIntentDamage;

                var weakAmount = target.GetPowerAmount<WeakPower>();
                var hasDebilitatePower = target.HasPower<DebilitatePower>();
                
                // Weak multiplies by 0.75, or by 0.5 when the target also has Debilitate;
                // Debilitate alone changes nothing.
                if (weakAmount > 0)
                {
                    if (hasDebilitatePower)
                    {
                        predictedDamage *= 0.5m;
                    }
                    else
                    {
                        predictedDamage *= 0.75m;
                    }
                }
                

                if (target.HasPower<ShrinkPower>())
                {
                    predictedDamage *= 0.7m;
                }
                
                // Vulnerable, HardToKill and Intangible are read from the card's owner, because
                // the forecast is damage that would land on the owner.
                if (owner != null && owner.HasPower<VulnerablePower>())
                {
                    predictedDamage *= 1.5m;
                }
                
                if (owner != null)
                {
                    var hardToKill = owner.GetPowerAmount<HardToKillPower>();
                    if (hardToKill > 0)
                    {
                        // HardToKill caps the forecast at its stack amount; this happens after the
                        // multiplicative scaling.
                        predictedDamage = Math.Min(predictedDamage, hardToKill);
                    }
                }
                
                if (owner != null && owner.HasPower<IntangiblePower>())
                {
                    // Intangible replaces the capped forecast with 1, so the percentage step below
                    // works from 1.
                    predictedDamage = 1m;
                }
                
                var multiplierPercent = 100;
                // The value is read from the card's live DynamicVars so that an upgrade's new
                // BaseValue is used. When the variable is not found, 100 is used.
                if (card != null && card.DynamicVars.TryGetValue("Multiplier", out var multiVar))
                {
                    multiplierPercent = (int)multiVar.BaseValue;
                }
                // Example: a forecast of 24 under Weak becomes 18, and at 150 percent becomes 27;
                // the final cast truncates any fraction.
                predictedDamage *= multiplierPercent / 100m;
                return (int)predictedDamage;
            })
        ];

        public override IEnumerable<CardKeyword> CanonicalKeywords =>
        [
            MyKeywords.Mltx
        ];
        
        protected override IEnumerable<IHoverTip> AdditionalHoverTips => [];

        public override CardAssetProfile AssetProfile =>
            new("res://EVREVEL/ui/cards/mlxzdj.png", FramePath: GetFramePathByType());

        /// <summary>
        /// type is a constant Attack, so this always resolves to the attack frame.
        /// </summary>
        private string GetFramePathByType()
        {
            return type switch
            {
                CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
                CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
                _ => "res://EVREVEL/ui/kakuang/power.png"
            };
        }

        public Mlxzdj() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
        {
            // Sets the mana cost to BaseManaCost (2); the computed ManaCost variable above starts
            // from that same base.
            this.SecondaryCosts().Set(ManaConstants.FullId, BaseManaCost);
        }
        private void PlaySound(string soundPath)
        {
            // Only .mp3 and .wav paths load a stream; any other extension leaves it null and
            // nothing plays.
            AudioStream? stream = null;
            if (soundPath.EndsWith(".mp3"))
                stream = GD.Load<AudioStreamMP3>(soundPath);
            else if (soundPath.EndsWith(".wav"))
                stream = GD.Load<AudioStreamWav>(soundPath);

            if (stream != null)
            {
                var player = new AudioStreamPlayer();
                player.Stream = stream;
                // The player frees itself when playback finishes. It is added to the combat room
                // only if one exists.
                player.Finished += () => player.QueueFree();

                var combatRoom = NCombatRoom.Instance;
                combatRoom?.AddChildSafely(player);
                player.Play();
            }
        }
        protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
        {
            // With no target the card does nothing at all, not even the animation or the sound.
            if (cardPlay.Target == null) return;

            await CreatureCmd.TriggerAnim(Owner.Creature, "cast", Owner.Character.CastAnimDelay);
            PlaySound("res://EVREVEL/sounds/castyx.mp3");
            
            // The hit uses the CalculatedDamage variable, whose multiplier callback above supplies
            // the forecast.
            await DamageCmd.Attack(DynamicVars.CalculatedDamage)
                .FromCard(this, cardPlay)
                .Targeting(cardPlay.Target)
                .WithHitFx("vfx/vfx_hyperbeam_impact")
                .Execute(choiceContext);
        }

        protected override void OnUpgrade()
        {
            // The new percentage is written back into the Multiplier variable so the damage
            // callback picks it up. Energy then drops from 2 to 1, and the cost is never lowered
            // below 0.
            _damageMultiplier += 50;
            DynamicVars["Multiplier"].BaseValue = _damageMultiplier;

            if (EnergyCost.Canonical > 0)
            {
                EnergyCost.UpgradeBy(-1);
            }
        }
    }
}
