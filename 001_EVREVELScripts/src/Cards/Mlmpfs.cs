/*
 * Defines a status skill that spends the owner's mana as an X-style secondary cost and turns it
 * into extra hits against every enemy. When played, it reads the mana actually spent and strips a
 * fixed set of powers and all block from each hittable enemy. It then runs one multi-hit attack
 * whose pre-damage hook plays the animation, sound and beam effects. While the card is held, the
 * HitCount variable previews five hits plus the owner's current mana. If the card is still in hand
 * at turn end, it deals 99 unpowered damage to its owner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Godot;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using STS2RitsuLib.Interop.AutoRegistration;
using EVREVEL.Scripts.Keywords; 
using MegaCrit.Sts2.Core.Assets;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Cards;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.Nodes;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx; 
using MegaCrit.Sts2.Core.Saves.Runs;
using MegaCrit.Sts2.Core.ValueProps;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Combat.SecondaryResources;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mlmpfs : ModCardTemplate
{
    /// <summary>
    /// Upgrade cap, 1 by default. It is exposed through a saved property, so a cap changed by
    /// SetMaxUpgradeLevel is kept in saves, and MaxUpgradeLevel reads it instead of a constant.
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

    private const int energyCost = 3;
    private const CardType type = CardType.Skill;
    private const CardRarity rarity = CardRarity.Status;
    private const TargetType targetType = TargetType.AllEnemies;
    private const bool shouldShowInCardLibrary = false;

    /// <summary>
    /// Becomes 45 per hit after the upgrade below.
    /// </summary>
    private const int BaseDamagePerHit = 33;

    private const int BaseHitCount = 5;

    private const int ExtraHitsPerMana = 1;

    private static readonly Type[] PowersToRemove =
    [
        typeof(IntangiblePower),
        typeof(HardToKillPower),
        typeof(StrengthPower),
        typeof(ArtifactPower),
        typeof(DexterityPower),
        typeof(SlipperyPower),
        typeof(VigorPower),
        typeof(RitualPower),
        typeof(SkittishPower),
        typeof(HardenedShellPower)
    ];

    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new DynamicVar("EVREVEL-MLMPFS-MANA-REWARD", 0m)
            .WithSharedTooltip("EVREVEL-MLMPFS-EXTRA", "static_hover_tips"),
        new DamageVar(BaseDamagePerHit, DamageProps.card),
        ModCardVars.Computed("HitCount", BaseHitCount, (card, _) =>
        {
            // This is a preview that uses the mana the owner holds now, so 4 mana shows 9 hits.
            // With no card or no owner creature it falls back to 5. OnPlay counts the mana spent
            // instead.
            if (card == null) return BaseHitCount;
            var player = card.Owner?.Creature;
            if (player == null) return BaseHitCount;

            var currentMana = SecondaryResourceCmd.Get(card.Owner, ManaConstants.FullId);
            return BaseHitCount + currentMana;
        })
    ];

    public override IEnumerable<CardKeyword> CanonicalKeywords => new[] { 
        CardKeyword.Exhaust, 
        CardKeyword.Ethereal,
        MyKeywords.Mltx, 
        MyKeywords.MlJx
    };

    /// <summary>
    /// Pairs with OnTurnEndInHand below, which damages the owner if the card is still in hand at
    /// turn end.
    /// </summary>
    public override bool HasTurnEndInHandEffect => true;

    protected override bool IsPlayable
    {
        get
        {
            if (!base.IsPlayable) return false;
            // Looks at canonical keyword lists only. A single Mlcf card in hand blocks play, and a
            // card whose list is null counts as not having the keyword.
            int mlcfInHandCount = PileType.Hand.GetPile(Owner).Cards
                .Count(card => card.CanonicalKeywords != null && card.CanonicalKeywords.Contains(MyKeywords.Mlcf));
            return mlcfInHandCount == 0;
        }
    }

    public override CardAssetProfile AssetProfile => new(
        "res://EVREVEL/ui/cards/mlmpfs.png",
        null,
        GetFramePathByType()
    );

    /// <summary>
    /// type is the const Skill, so this always returns the skill frame.
    /// </summary>
    private string GetFramePathByType() => type switch
    {
        CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
        CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
        _ => throw new ArgumentException("Invalid card type")
    };

    public Mlmpfs()
        : base(
            canonicalEnergyCost: energyCost,
            type: type,
            rarity: rarity,
            targetType: targetType,
            shouldShowInCardLibrary: shouldShowInCardLibrary)
    {
        // X-style mana cost. OnPlay reads the amount spent from the CardPlay rather than the
        // current pool.
        this.SecondaryCosts().Set(ManaConstants.FullId, SecondaryResourceCost.X(1));
    }

    
    private void PlayMpfsSound()
    {
        var stream = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mlmpfs.mp3");
        if (stream != null)
        {
            var player = new AudioStreamPlayer();
            player.Stream = stream;
            // The player frees itself once playback ends, so each play creates and discards its
            // own node.
            player.Finished += () => player.QueueFree();
            NCombatRoom.Instance?.AddChildSafely(player);
            player.Play();
        }
    }

    private async Task RemoveTargetedPowers(Creature creature, PlayerChoiceContext choiceContext)
    {
        // Copied to a list first because PowerCmd.Remove changes creature.Powers during the loop.
        // Matching is on exact runtime type, so subclasses of the listed powers are kept.
        var powersToRemoveList = creature.Powers
            .Where(p => PowersToRemove.Contains(p.GetType()))
            .ToList();

        foreach (var power in powersToRemoveList)
        {
            await PowerCmd.Remove(power);
        }
    }

    public override async Task OnEnqueuePlayVfx(Creature target)
    {
        await CreatureCmd.TriggerAnim(Owner.Creature, "cast", Owner.Character.CastAnimDelay);
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        var manaSpent = cardPlay.SecondaryResources().Value(ManaConstants.FullId);
        // For example, 3 mana spent gives 5 + 3 = 8 hits of 33 damage on each enemy before
        // modifiers.
        int totalHitCount = BaseHitCount + manaSpent;
        
        if (CombatState == null) return;
        // This snapshot is reused by the effects loop, so the beams target the same enemies that
        // were stripped here.
        var allEnemies = CombatState.HittableEnemies.ToList();
        foreach (var enemy in allEnemies)
        {
            await RemoveTargetedPowers(enemy, choiceContext);
            // All block is removed before the attack, so block the enemy already held cannot
            // absorb any hit.
            if (enemy.Block > 0)
            {
                await CreatureCmd.LoseBlock(choiceContext, enemy, enemy.Block, null);
            }
        }

        // Uses the base damage, which includes the +12 upgrade, and the spent-mana hit count, not
        // the HitCount preview.
        await DamageCmd.Attack(DynamicVars.Damage.BaseValue)
            .WithHitCount(totalHitCount)
            .FromCard(this, cardPlay)
            .TargetingAllOpponents(CombatState)
            .BeforeDamage(async () => {
                // Runs before damage: cast animation, sound, a vignette over the global UI, then
                // one beam and one impact effect per snapshotted enemy.
                await CreatureCmd.TriggerAnim(Owner.Creature, "mfpz", Owner.Character.CastAnimDelay);
                PlayMpfsSound();
                
                var backVfx = NSmokyVignetteVfx.Create(new Color("#88aaff"), new Color("#88aaff"));
                NRun.Instance?.GlobalUi.AddChildSafely(backVfx);
                
                foreach (var enemy in allEnemies)
                {
                    var attackVfx = NHyperbeamVfx.Create(Owner.Creature, enemy);
                    NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(attackVfx);
                    
                    var impactVfx = NHyperbeamImpactVfx.Create(Owner.Creature, enemy);
                    NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(impactVfx);
                }
            })
            .WithHitFx("vfx/vfx_attack_blunt", null, "heavy_attack.mp3")
            .Execute(choiceContext);
    }

    protected override async Task OnTurnEndInHand(PlayerChoiceContext choiceContext)
    {
        // Uses the owner both as target and as damage source, with this card as the cause.
        await CreatureCmd.Damage(choiceContext, Owner.Creature, 99m, DamageProps.unpowered, Owner.Creature, this, null);
    }

    protected override void OnUpgrade()
    {
        DynamicVars.Damage.UpgradeValueBy(12m);
    }
}
