/*
 * Defines a two-energy Skill card that grants block equal to the damage the targeted enemy's next
 * move is expected to deal to the owner. The estimate is computed twice with the same steps. The
 * CalculatedBlockVar multiplier computes it for the value shown on the card, and GetEnemyDamage
 * computes it for the block OnPlay actually grants. Both add the target's Strength and Vigor and
 * the owner's Tainted to each attack intent's per-hit damage. They then apply Weak, Shrink,
 * Vulnerable, HardToKill and Intangible in that order. The card also charges mana as a secondary
 * cost and keeps an upgrade cap that is saved with the run.
 */
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Saves.Runs;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.ValueProps;
using STS2RitsuLib;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Combat.SecondaryResources;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Characters;
using MegaCrit.Sts2.Core.MonsterMoves.Intents;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.MonsterMoves.Intents;
using MegaCrit.Sts2.Core.MonsterMoves.MonsterMoveStateMachine;
using EVREVEL.Scripts.Powers;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using STS2RitsuLib;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using MegaCrit.Sts2.Core.Context;
using MegaCrit.Sts2.Core.ValueProps;
using MegaCrit.Sts2.Core.Hooks;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using Godot;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mlpz : ModCardTemplate
{
    private const int energyCost = 2;
    private const CardType type = CardType.Skill;
    private const CardRarity rarity = CardRarity.Common;
    private const TargetType targetType = TargetType.AnyEnemy;
    private const bool shouldShowInCardLibrary = true;

    /// <summary>
    /// Mana charged through the secondary-cost system in the constructor, and the starting point
    /// for the displayed ManaCost value.
    /// </summary>
    private const int BaseManaCost = 2;

    /// <summary>
    /// Exposes the upgrade cap to save data, so a value set through SetMaxUpgradeLevel survives
    /// saving and reloading; it reads and writes the same field that MaxUpgradeLevel reports.
    /// </summary>
    [SavedProperty]
    public int SavedMaxUpgradeLevel { get => _maxUpgradeLevel; set => _maxUpgradeLevel = value; }

    public override int MaxUpgradeLevel => _maxUpgradeLevel;

    public void SetMaxUpgradeLevel(int value)
    {
        _maxUpgradeLevel = value;
    }

    /// <summary>
    /// Defaults to one allowed upgrade.
    /// </summary>
    private int _maxUpgradeLevel = 1;

    public override bool GainsBlock => true;

    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        ModCardVars.Computed("ManaCost",
            BaseManaCost,
            (card, target) =>
            {
                // The null-conditional chain lets the preview run without an owner; with no owner
                // there are zero Mlxhtz stacks and the full cost is shown.
                var owner = card?.Owner?.Creature;
                int mlxhtzAmount = owner?.GetPowerAmount<Mlxhtz>() ?? 0;
                // Each Mlxhtz stack lowers the shown mana cost by one, clamped at zero: 1 stack
                // shows 2-1=1, and 3 stacks show max(0,-1)=0.
                return mlxhtzAmount > 0 ? Math.Max(0, BaseManaCost - mlxhtzAmount) : BaseManaCost;
            }),
        new CalculationBaseVar(0m),
        new CalculationExtraVar(1m),
        new CalculatedBlockVar(ValueProp.Move)
            .WithMultiplier((card, target) =>
            {
                // Without a target or a card there is nothing to estimate, so the preview
                // multiplier is zero.
                if (target == null) return 0;
                if (card == null) return 0;

                var owner = card.Owner?.Creature;

                int enemyDamage = 0;
                var moveState = target.Monster?.NextMove;
                if (moveState != null)
                {
                    foreach (var intent in moveState.Intents)
                    {
                        if (intent is AttackIntent attack)
                        {
                            // A missing damage calculator counts as zero damage for that intent.
                            decimal moveDamage = attack.DamageCalc?.Invoke() ?? 0;

                            // Repeats of zero or less are treated as a single hit.
                            int hits = attack.Repeats > 0 ? attack.Repeats : 1;

                            int strength = target.GetPowerAmount<StrengthPower>();
                            int vigor = target.GetPowerAmount<VigorPower>();
                            int tainted = owner?.GetPowerAmount<TaintedPower>() ?? 0;

                            // Strength, Vigor and the owner's Tainted are added to every hit, and
                            // each intent's total is truncated to int before it is summed.
                            decimal singleHitDamage = moveDamage + strength + vigor + tainted;
                            enemyDamage += (int)(singleHitDamage * hits);
                        }
                    }
                }

                decimal damage = enemyDamage;

                int weak = target.GetPowerAmount<WeakPower>();
                bool debilitate = target.HasPower<DebilitatePower>();
                // Debilitate only matters together with Weak: Debilitate alone changes nothing,
                // Weak alone cuts the damage to 75%, and both together cut it to 50%.
                if (weak > 0)
                {
                    if (debilitate) damage *= 0.5m;
                    else damage *= 0.75m;
                }

                if (target.HasPower<ShrinkPower>()) damage *= 0.7m;

                if (owner != null && owner.HasPower<VulnerablePower>())
                    damage *= 1.5m;

                // HardToKillPower caps the estimate at its amount; for example, 24 estimated
                // damage with 5 stacks becomes 5.
                if (owner != null)
                {
                    int hardToKill = owner.GetPowerAmount<HardToKillPower>();
                    if (hardToKill > 0)
                        damage = Math.Min(damage, hardToKill);
                }

                // Intangible replaces the result with 1 even when the enemy has no attack intent,
                // so the estimate is not zero in that case.
                if (owner != null && owner.HasPower<IntangiblePower>())
                    damage = 1;

                // Truncates toward zero. Worked example, identical in GetEnemyDamage: one intent
                // of 10 damage hitting twice with 2 Strength gives (10+2)×2=24. Weak brings it to
                // 18, Shrink to 12.6, and Vulnerable on the owner to 18.9, which is returned as
                // 18.
                return (decimal)(int)damage;
            })
    ];

    public override IEnumerable<CardKeyword> CanonicalKeywords => [MyKeywords.Mltx];

    /// <summary>
    /// Runs the same estimate as the preview multiplier but reads the owner from this card's Owner;
    /// OnPlay turns the result into block.
    /// </summary>
    private int GetEnemyDamage(Creature target)
    {
        int enemyTotalDamage = 0;

        var moveState = target.Monster?.NextMove;
        if (moveState != null)
        {
            foreach (var intent in moveState.Intents)
            {
                if (intent is AttackIntent attack)
                {
                    decimal moveDamage = attack.DamageCalc?.Invoke() ?? 0;

                    int repeats = attack.Repeats > 0 ? attack.Repeats : 1;

                    int strength = target.GetPowerAmount<StrengthPower>();
                    int vigor = target.GetPowerAmount<VigorPower>();
                    int tainted = Owner?.Creature != null ? Owner.Creature.GetPowerAmount<TaintedPower>() : 0;

                    decimal singleHitDamage = moveDamage + strength + vigor + tainted;

                    enemyTotalDamage += (int)(singleHitDamage * repeats);
                }
            }
        }

        decimal enemyDamage = enemyTotalDamage;

        int weakAmount = target.GetPowerAmount<WeakPower>();
        bool hasDebilitate = target.HasPower<DebilitatePower>();
        if (weakAmount > 0)
        {
            if (hasDebilitate)
                enemyDamage *= 0.5m;
            else
                enemyDamage *= 0.75m;
        }

        if (target.HasPower<ShrinkPower>())
            enemyDamage *= 0.7m;

        if (Owner?.Creature != null && Owner.Creature.HasPower<VulnerablePower>())
            enemyDamage *= 1.5m;

        if (Owner?.Creature != null)
        {
            int hardToKill = Owner.Creature.GetPowerAmount<HardToKillPower>();
            if (hardToKill > 0)
                enemyDamage = Math.Min(enemyDamage, hardToKill);
        }

        if (Owner?.Creature != null && Owner.Creature.HasPower<IntangiblePower>())
            enemyDamage = 1;

        return (int)enemyDamage;
    }

    public override CardAssetProfile AssetProfile => new(
        PortraitPath: "res://EVREVEL/ui/cards/mlpz.png",
        PortraitTextureAtlasAssetName: null,
        FramePath: GetFramePathByType()
    );

    /// <summary>
    /// cardType is fixed to Skill, so this always returns the skill frame path.
    /// </summary>
    private string GetFramePathByType()
    {
        var cardType = CardType.Skill;
        return cardType switch
        {
            CardType.Attack => "",
            _ => "res://EVREVEL/ui/kakuang/skill.png",
        };
    }

    public Mlpz() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
    {
        // Registers the mana cost with the secondary-resource system using BaseManaCost, not the
        // Mlxhtz-reduced preview value.
        this.SecondaryCosts().Set(ManaConstants.FullId, BaseManaCost);
    }

    /// <summary>
    /// Loads the cast sound on each call. When it loads, a new player is created, set to free
    /// itself when playback finishes, and attached to the current combat room if one exists.
    /// </summary>
    private void PlayCastSound()
    {
        var audioStream = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mlfangyu.mp3");
        if (audioStream != null)
        {
            var audioPlayer = new AudioStreamPlayer();
            audioPlayer.Stream = audioStream;
            audioPlayer.Finished += () => audioPlayer.QueueFree();

            var combatRoom = MegaCrit.Sts2.Core.Nodes.Rooms.NCombatRoom.Instance;
            combatRoom?.AddChildSafely(audioPlayer);
            audioPlayer.Play();
        }
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // With no target, the play does nothing: no animation, no sound and no block.
        if (cardPlay.Target == null) return; 

        await CreatureCmd.TriggerAnim(Owner.Creature, "mfpz", Owner.Character.CastAnimDelay);
        PlayCastSound();

        int blockAmount = GetEnemyDamage(cardPlay.Target);

        // A zero estimate, such as from an enemy that is not attacking, grants no block. The block
        // granted here uses ValueProp.Unpowered, while the preview var uses ValueProp.Move.
        if (blockAmount > 0)
        {
            var blockVar = new BlockVar(blockAmount, ValueProp.Unpowered);
            await CreatureCmd.GainBlock(Owner.Creature, blockVar, cardPlay, false);
        }
    }

    protected override void OnUpgrade()
    {
        // Each upgrade lowers the energy cost by one but never below zero; from the base of 2, the
        // first upgrade gives 1.
        if (base.EnergyCost.Canonical > 0)
        {
            base.EnergyCost.UpgradeBy(-1);
        }
    }
}
