/*
 * Attack card that hits every enemy once, plus one extra hit for each mana cost the owner can
 * cover, up to a cap that an upgrade raises. OnPlay counts the hits from current mana and passes
 * that count to DamageCmd with a zero base. As each hit is about to land, BeforeAttackHit charges
 * mana for every hit after the first and sets that hit's damage from the shared _hitCount, which
 * OnPlay resets to 0 first. The per-hit mana cost drops with the owner's Mlxhtz power, and the
 * HitCount var repeats the counting for the card text.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Commands.Builders;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Saves;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Powers;
using MegaCrit.Sts2.Core.Saves.Runs;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Combat.AttackHits;
using STS2RitsuLib.Combat.SecondaryResources;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Models.Mechanics;
using STS2RitsuLib.Scaffolding.Content;
using EVREVEL.Scripts.Pools;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mllzsj : ModCardTemplate, IAttackHitHookListener
{

    /// <summary>
    /// Exposes _maxUpgradeLevel to the saved-property mechanism; MaxUpgradeLevel reports the same
    /// field.
    /// </summary>
    [SavedProperty]
    public int SavedMaxUpgradeLevel
    {
        get => _maxUpgradeLevel;
        set => _maxUpgradeLevel = value;
    }

    public override int MaxUpgradeLevel => _maxUpgradeLevel;

    /// <summary>
    /// Writes the field MaxUpgradeLevel reads, so the new cap applies at once.
    /// </summary>
    public void SetMaxUpgradeLevel(int value)
    {
        _maxUpgradeLevel = value;
    }

    /// <summary>
    /// Defaults to 1, allowing a single upgrade unless SetMaxUpgradeLevel or a saved value changes
    /// it.
    /// </summary>
    private int _maxUpgradeLevel = 1;
    /// <summary>
    /// Starts at BaseMaxExtraHits and grows by 2 per upgrade, so the hit cap is 5 unupgraded
    /// and 7 after one upgrade.
    /// </summary>
    private int _maxExtraHits = BaseMaxExtraHits;

    private const int energyCost = 2;
    private const CardType type = CardType.Attack;
    private const CardRarity rarity = CardRarity.Token;
    private const TargetType targetType = TargetType.AllEnemies;
    private const bool shouldShowInCardLibrary = true;
    private const int BaseManaCost = 3;
    /// <summary>
    /// Index of the next hit in the current play: hit 0 is unscaled and free, and each later hit
    /// pays mana and scales damage.
    /// </summary>
    private int _hitCount = 0;
    
    public Mllzsj() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
    {
        // Registers a mana cost of 3 as a secondary cost alongside the 2 energy.
        this.SecondaryCosts().Set(ManaConstants.FullId, BaseManaCost);
    }
    
    private const int BaseMaxExtraHits = 4;
    /// <summary>
    /// Compounds once per earlier hit: with base 8, hits deal 8, 8, 9 and 10, since 8.8, 9.68 and
    /// 10.648 are truncated.
    /// </summary>
    private const float DamageMultiplierPerHit = 1.1f;
    
    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new DamageVar(8m, DamageProps.card),
        
        ModCardVars.Computed("ManaCost", BaseManaCost, (card, target) =>
        {
            // Previews the per-hit cost after the Mlxhtz reduction; a missing card or owner falls
            // back to the full 3.
            return GetEffectiveManaCost(card?.Owner?.Creature);
        }),
        
        new IntVar("MaxHitCount", _maxExtraHits + 1),
        
        ModCardVars.Computed("HitCount", 1m, card => 
        {
            if (card == null) return 1m;
        
            var player = card.Owner;
            if (player == null) return 1m;

            int maxAdditionalHits = _maxExtraHits;
            int currentMana = SecondaryResourceCmd.Get(player, ManaConstants.FullId);
            int manaCost = GetEffectiveManaCost(player.Creature);

            // With less mana than one cost the preview still shows the single free hit.
            if (currentMana < manaCost) return 1m;

            // Reserves the first cost, which the play pays before OnPlay counts extras, so 9 mana
            // previews 1 + 2 = 3 hits at full cost, as OnPlay deals.
            int remainingMana = currentMana - manaCost;
            int additionalHitsFromMana = 0;

            // When Mlxhtz brings the cost to 0, only the hit cap ends this loop.
            while (remainingMana >= manaCost && additionalHitsFromMana < maxAdditionalHits)
            {
                additionalHitsFromMana++;
                remainingMana -= manaCost;
            }

            return 1 + additionalHitsFromMana;
        })
    ];

    public override IEnumerable<CardKeyword> CanonicalKeywords => [MyKeywords.Mltx,MyKeywords.Mlfl];

    public override CardAssetProfile AssetProfile => new(
        PortraitPath: "res://EVREVEL/ui/cards/mllzsj.png",
        FramePath: GetFramePathByType()
    );

    private string GetFramePathByType()
    {
        return type switch
        {
            CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",  
            _               => "res://EVREVEL/ui/kakuang/skill.png"
        };
    }

    /// <summary>
    /// Subtracts the Mlxhtz amount from 3 and floors the result at 0: an amount of 1 gives 2, and 5
    /// gives 0. With no creature or no Mlxhtz, the cost stays 3.
    /// </summary>
    private static int GetEffectiveManaCost(Creature creature)
    {
        var mlxhtzAmount = creature?.GetPowerAmount<Mlxhtz>() ?? 0;
        return mlxhtzAmount > 0 ? Math.Max(0, BaseManaCost - mlxhtzAmount) : BaseManaCost;
    }

    public async Task BeforeAttackHit(AttackHitContext context)
    {
        // Hits from other cards pass through untouched, neither charged nor rescaled.
        if (context.CardSource != this)
            return;
        
        // Extra hits pay the current mana cost each as they land; when mana has run short the hit
        // still happens, only unpaid.
        if (_hitCount > 0)
        {
            var currentMana = SecondaryResourceCmd.Get(this.Owner, ManaConstants.FullId);
            int manaCost = GetEffectiveManaCost(this.Owner?.Creature);
            if (currentMana >= manaCost)
            {
                await SecondaryResourceCmd.Set(this.Owner, ManaConstants.FullId, currentMana - manaCost, null); 
            }
        }

        // Replaces the zero damage given to DamageCmd.Attack with base damage times 1.1 raised to
        // the number of hits already dealt, truncated to int.
        int baseDamage = (int)DynamicVars.Damage.BaseValue;
        int currentDamage = (int)(baseDamage * Math.Pow(DamageMultiplierPerHit, _hitCount));
        context.Damage = currentDamage;
        
        // Incremented after use so the first hit of a play sees 0.
        _hitCount++;
    }

    public async Task AfterAttackHit(AttackHitContext context)
    {
        await Task.CompletedTask;
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        if (CombatState == null) return;
    
        _hitCount = 0;
        
        int initialMana = SecondaryResourceCmd.Get(this.Owner, ManaConstants.FullId);
        int maxAdditionalHits = _maxExtraHits;
        int remainingMana = initialMana;
        int expectedExtraHits = 0;
        int manaCost = GetEffectiveManaCost(this.Owner?.Creature);

        // Counts extra hits against the full mana without paying yet; the charges happen hit by
        // hit in BeforeAttackHit.
        while (remainingMana >= manaCost && expectedExtraHits < maxAdditionalHits)
        {
            expectedExtraHits++;
            remainingMana -= manaCost;
        }

        int totalHits = expectedExtraHits + 1;

        if (totalHits > 0)
        {
            var vfxColor = new Color("44AAFF80");
            double secondsPerHit = SaveManager.Instance.PrefsSave.FastMode == MegaCrit.Sts2.Core.Settings.FastModeType.Fast ? 0.2 : 0.3;
            // Effect length grows with hits but counts at most 8: at normal speed, 5 hits last 0.8
            // + 5×0.3 = 2.3 s.
            double vfxDuration = 0.8 + Math.Min(8, totalHits) * secondsPerHit;
        
            NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(NHorizontalLinesVfx.Create(vfxColor, vfxDuration));
            SfxCmd.Play("event:/sfx/characters/ironclad/ironclad_whirlwind");
            NRun.Instance?.GlobalUi.AddChildSafely(NSmokyVignetteVfx.Create(vfxColor, vfxColor));
        }

        // Zero base because BeforeAttackHit sets each hit's damage.
        await DamageCmd.Attack(0m)
            .WithHitCount(totalHits)
            .FromCard(this, cardPlay)
            .TargetingAllOpponents(CombatState)
            .WithHitFx("vfx/vfx_giant_horizontal_slash")
            .Execute(choiceContext);

        await CreatureCmd.TriggerAnim(Owner.Creature, "attack", Owner.Character.CastAnimDelay);
    }

    protected override void OnUpgrade()
    {
        // Damage goes from 8 to 11 and the extra-hit cap from 4 to 6, so MaxHitCount shows 7.
        // HitCount is reset to its single-hit baseline.
        DynamicVars.Damage.UpgradeValueBy(3m);
        _maxExtraHits += 2; 
        DynamicVars["MaxHitCount"].BaseValue = _maxExtraHits + 1;
        DynamicVars["HitCount"].BaseValue = 1m;
    }
}
