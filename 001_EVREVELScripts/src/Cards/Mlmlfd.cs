/*
 * A two-energy attack card that also costs 2 Mana. When played at one enemy, it exhausts every
 * card in the owner's Deck pile that has the Mltx keyword, then hits the target once plus once for
 * each card it exhausted. Two computed card variables show live values. ManaCost is reduced by the
 * owner's Mlxhtz power amount, and HitCount counts the Mltx cards the same way OnPlay does. Each
 * upgrade adds 3 damage, and the upgrade cap is a saved property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Commands.Builders;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Saves.Runs;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Combat.SecondaryResources;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using EVREVEL.Scripts.Keywords;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mlmlfd : ModCardTemplate
{
    private const int energyCost = 2;
    private const CardType type = CardType.Attack;
    private const CardRarity rarity = CardRarity.Common;
    private const TargetType targetType = TargetType.AnyEnemy;
    private const bool shouldShowInCardLibrary = true;
    private const int BaseManaCost = 2;
    private int _maxUpgradeLevel = 1;
    private int _baseDamage = 7;

    /// <summary>
    /// Saving the cap means a value changed through SetMaxUpgradeLevel is restored with the run
    /// instead of falling back to 1.
    /// </summary>
    [SavedProperty]
    public int SavedMaxUpgradeLevel
    {
        get => _maxUpgradeLevel;
        set => _maxUpgradeLevel = value;
    }

    public override int MaxUpgradeLevel => _maxUpgradeLevel;
    public void SetMaxUpgradeLevel(int value) => _maxUpgradeLevel = value;

    public Mlmlfd() : base(
        energyCost,
        type,
        rarity,
        targetType,
        shouldShowInCardLibrary)
    {
        this.SecondaryCosts().Set(ManaConstants.FullId, BaseManaCost);
    }

    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new DamageVar(_baseDamage, ValueProp.Move),
        ModCardVars.Computed("ManaCost", BaseManaCost, (card, _) =>
        {
            var creature = card?.Owner?.Creature;
            var mlxhtzAmount = creature?.GetPowerAmount<Mlxhtz>() ?? 0;
            return mlxhtzAmount > 0 ? Math.Max(0, BaseManaCost - mlxhtzAmount) : BaseManaCost;
        }),
        ModCardVars.Computed("HitCount", 1, (card, _) =>
        {
            // Outside live combat, such as in the card library or with no owner, the shown count
            // stays at 1.
            if (card == null) return 1;
            if (card.Owner == null) return 1;
            var combatState = card.CombatState;
            if (combatState == null || !combatState.IsLiveCombat())
            {
                return 1;
            }
            var deck = PileType.Deck.GetPile(card.Owner);
            // Counts the same Mltx cards that OnPlay will exhaust, so the shown hit count matches
            // the hits actually dealt.
            var mltxCount = deck.Cards.Count(c => c.CanonicalKeywords != null && c.CanonicalKeywords.Contains(MyKeywords.Mltx));
            return 1 + mltxCount;
        }),
    ];

    /// <summary>
    /// Reads the damage from the dynamic variable, so any upgrades already applied are included.
    /// </summary>
    private int GetBaseDamage() => (int)DynamicVars.Damage.BaseValue;

    public override IEnumerable<CardKeyword> CanonicalKeywords => [MyKeywords.Mltx];

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // The card targets any enemy, so a play without a target throws here before anything is
        // exhausted.
        ArgumentNullException.ThrowIfNull(cardPlay.Target, nameof(cardPlay.Target));

        var deck = PileType.Deck.GetPile(Owner);
        // The matching cards are copied into a list before any exhaust runs, so the count and the
        // loop both work on this fixed snapshot.
        var mltxCards = deck.Cards.Where(c => c.CanonicalKeywords != null && c.CanonicalKeywords.Contains(MyKeywords.Mltx)).ToList();
        var mltxCount = mltxCards.Count;
        var totalHits = 1 + mltxCount;

        var baseDmg = GetBaseDamage();
        var target = cardPlay.Target;

        foreach (var card in mltxCards)
        {
            await CardCmd.Exhaust(choiceContext, card);
        }

        var shivVfx = NShivThrowVfx.Create(Owner.Creature, target, new Godot.Color("4444ff"));
        if (shivVfx != null) shivVfx.Scale = new Godot.Vector2(1.5f, 1.5f);
        NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(shivVfx);

        await CreatureCmd.TriggerAnim(
            Owner.Creature,
            "cast",
            Owner.Character.CastAnimDelay
        );

        // Each hit is a separate awaited attack. With 2 Mltx cards the loop runs 3 times, dealing
        // 3 × 7 = 21 before modifiers.
        for (var i = 0; i < totalHits; i++)
        {
            await DamageCmd.Attack(baseDmg)
                .FromCard(this, cardPlay)
                .Targeting(target)
                .WithHitFx("vfx/vfx_starry_impact", "4444ff")
                .Execute(choiceContext);
        }
    }

    protected override void OnUpgrade()
    {
        // Both the field and the variable are updated so that later reads agree. One upgrade takes
        // the damage from 7 to 10, and every further upgrade allowed by a raised cap adds 3 more.
        _baseDamage += 3;
        DynamicVars.Damage.BaseValue = _baseDamage;
    }

    public override CardAssetProfile AssetProfile => new CardAssetProfile(
        PortraitPath: "res://EVREVEL/ui/cards/mlmlfd.png",
        FramePath: GetFramePathByType()
    );

    /// <summary>
    /// Because type is the constant Attack, this returns the attack frame.
    /// </summary>
    private string GetFramePathByType()
    {
        return type switch
        {
            CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
            CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
            CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
            _ => null
        };
    }
}
