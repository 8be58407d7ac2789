/*
 * Defines a two-energy Rare Attack card, registered into EvrevelCardPool, that hits one chosen
 * enemy with damage taken from a CalculatedDamageVar. That var's multiplier returns the base
 * damage only when the target is at or below half its max HP, and 0 otherwise. The base is held in
 * a CalculationBaseVar that starts at 24 and becomes 32 on upgrade. The constructor sets a
 * secondary mana cost of 3 through SecondaryCosts. Separately, the ManaCost computed var reports 3
 * minus the owner's Mlxhtz amount, never below 0. Playing it without a target does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Godot;
using MegaCrit.Sts2.Core.Animation;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.DevConsole.ConsoleCommands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.Hooks;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Multiplayer.Game;
using MegaCrit.Sts2.Core.Nodes;
using MegaCrit.Sts2.Core.Models.Monsters;
using MegaCrit.Sts2.Core.Nodes.CommonUi;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Debug;
using MegaCrit.Sts2.Core.Nodes.Debug.Multiplayer;
using MegaCrit.Sts2.Core.Nodes.Debug.Missions;
using MegaCrit.Sts2.Core.Nodes.Cards.Holders;
using MegaCrit.Sts2.Core.Nodes.Cards;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.CommonUi;
using MegaCrit.Sts2.Core.Nodes.Rewards;
using MegaCrit.Sts2.Core.Nodes.Debug.Multiplayer;
using MegaCrit.Sts2.Core.Nodes.Events;
using MegaCrit.Sts2.Core.Nodes.Events.Custom.CrystalSphere;
using MegaCrit.Sts2.Core.Nodes.Events.Custom.CrystalSphere;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Relics;
using MegaCrit.Sts2.Core.Nodes.Rewards;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.TopBar;
using MegaCrit.Sts2.Core.Nodes;
using MegaCrit.Sts2.Core.Rooms;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Nodes.Events.Custom.CrystalSphere;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Runs;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Events;
using MegaCrit.Sts2.Core.Nodes.Cards.Holders;
using MegaCrit.Sts2.Core.Nodes.CommonUi;
using MegaCrit.Sts2.Core.Nodes.Debug;
using MegaCrit.Sts2.Core.Nodes.Screens.CardSelection;
using MegaCrit.Sts2.Core.Nodes.Screens.CharacterSelect;
using MegaCrit.Sts2.Core.Nodes.Screens.Timeline;
using MegaCrit.Sts2.Core.Nodes.Screens.MainMenu;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Assets;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Nodes.Vfx.Backgrounds.Doorways;
using MegaCrit.Sts2.Core.CardSelection;
using MegaCrit.Sts2.Core.Logging;
using MegaCrit.Sts2.Core.Saves.Runs;
using MegaCrit.Sts2.Core.Unlocks;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Multiplayer.Scopes;
using STS2RitsuLib.Patching.Core;
using STS2RitsuLib.Patching.Models;
using STS2RitsuLib.Scaffolding.Commands;
using STS2RitsuLib.Scaffolding.Content;
using STS2RitsuLib.Scaffolding.Content.Godot;
using STS2RitsuLib.Scaffolding.Content.Sync;
using STS2RitsuLib.Utils;
using STS2RitsuLib.Combat.SecondaryResources;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Modding;
using STS2RitsuLib.Models.Properties;
using EVREVEL.Scripts.Keywords;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mlpg : ModCardTemplate
{
    /// <summary>
    /// GetFramePathByType reads type; the constructor passes literal values equal to these
    /// constants rather than the constants themselves.
    /// </summary>
    private const int energyCost = 2;
    private const CardType type = CardType.Attack;
    private const CardRarity rarity = CardRarity.Rare;
    private const TargetType targetType = TargetType.AnyEnemy;
    private const bool shouldShowInCardLibrary = true;

    /// <summary>
    /// Used as the constructor's SecondaryCosts amount, and as both the starting value and the
    /// fallback of the ManaCost var.
    /// </summary>
    private const int BaseManaCost = 3;

    /// <summary>
    /// MaxUpgradeLevel reports this field. The saved property and SetMaxUpgradeLevel write it with
    /// no range check.
    /// </summary>
    private int _maxUpgradeLevel = 1;

    /// <summary>
    /// OnUpgrade changes this field. The CalculationBase var is built from it and is then updated
    /// alongside it.
    /// </summary>
    private int _baseDamage = 24;
    /// <summary>
    /// The comparison mixes int and decimal, so half of an odd max HP stays exact: MaxHp 45 gives
    /// 22.5, so 22 HP qualifies and 23 doesn't.
    /// </summary>
    private static readonly decimal DoubleDamageThreshold = 0.5m;
    
    [SavedProperty]
    public int SavedMaxUpgradeLevel { get => _maxUpgradeLevel; set => _maxUpgradeLevel = value; }
    public override int MaxUpgradeLevel => _maxUpgradeLevel;
    public void SetMaxUpgradeLevel(int value) => _maxUpgradeLevel = value;

    protected override IEnumerable<DynamicVar> CanonicalVars
    {
        // Every read of this getter builds fresh var objects from the current _baseDamage.
        get
        {
            var baseDamageVar = new CalculationBaseVar(_baseDamage);
            var extraDamageVar = new ExtraDamageVar(1m);
            var damageVar = new CalculatedDamageVar(ValueProp.Move);
            damageVar.WithMultiplier((card, target) =>
            {
                // With no target the multiplier is 0.
                if (target == null) return 0;
                int baseDamage = (int)card.DynamicVars.CalculationBase.BaseValue;
                // Worked example with base 24: MaxHp 80 sets the line at 40, so CurrentHp 40
                // returns 24 and CurrentHp 41 returns 0.
                if (target.CurrentHp <= target.MaxHp * DoubleDamageThreshold)
                {
                    return baseDamage * 1m;
                }
                return 0;
            });
            
            return new DynamicVar[]
            {
                ModCardVars.Computed(
                    "ManaCost",
                    BaseManaCost,
                    (card, _) =>
                    {
                        // A null card, owner or creature leaves the Mlxhtz amount at 0, which
                        // gives the plain cost. Mlxhtz 2 gives 1, and Mlxhtz 5 gives Math.Max(0,
                        // -2) = 0.
                        var creature = card?.Owner?.Creature;
                        int mlxhtzAmount = creature?.GetPowerAmount<Mlxhtz>() ?? 0;
                        return mlxhtzAmount > 0 ? Math.Max(0, BaseManaCost - mlxhtzAmount) : BaseManaCost;
                    }),

                baseDamageVar,
                extraDamageVar,
                damageVar
            };
        }
    }

    public override IEnumerable<CardKeyword> CanonicalKeywords =>
        [MyKeywords.Mltx];
    public override CardAssetProfile AssetProfile =>
        new CardAssetProfile("res://EVREVEL/ui/cards/mlpg.png", FramePath:GetFramePathByType());

    private string GetFramePathByType() => type switch
    {
        CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
        CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
        CardType.Power => "res://EVREVEL/ui/kakuang/skill.png",
        _ => "res://EVREVEL/ui/kakuang/attack.png"
    };
    
    public Mlpg() : base(energyCost, CardType.Attack, CardRarity.Rare, TargetType.AnyEnemy, true)
    {
        // The real mana cost is set here to BaseManaCost (3). The
        // ManaCost var above only feeds the card text.
        this.SecondaryCosts().Set(ManaConstants.FullId, BaseManaCost);
    }
    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // Returns before any attack when no target was chosen.
        if (cardPlay.Target == null) return;
        
        // Damage comes from the CalculatedDamage var, so the half-HP rule is applied through the
        // var's multiplier, not here. The attack is awaited, so the play completes only after the
        // hit.
        await DamageCmd.Attack(DynamicVars.CalculatedDamage)
            .FromCard(this, cardPlay)
            .Targeting(cardPlay.Target)
            .WithHitFx("vfx/vfx_attack_blunt", null, "blunt_attack.mp3")
            .Execute(choiceContext);
    }

    protected override void OnUpgrade()
    {
        // Adds 8 on each call and pushes the result into CalculationBase, which the multiplier
        // reads: 24 becomes 32.
        _baseDamage += 8;
        DynamicVars.CalculationBase.BaseValue = _baseDamage;
    }
}
