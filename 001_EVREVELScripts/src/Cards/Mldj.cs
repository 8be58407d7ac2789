/*
 * Defines a one-energy common Attack card for the EVREVEL pool that targets one opponent and deals
 * 6 damage, or 9 after an upgrade. The RegisterCard attribute places it in EvrevelCardPool. The
 * constant fields feed the primary constructor. The upgrade cap lives in a plain field that both
 * the saved property and SetMaxUpgradeLevel overwrite.
 */
using System;
using System.Threading.Tasks;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Hooks;
using MegaCrit.Sts2.Core.Models;
using System.Collections.Generic;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.ValueProps;
using MegaCrit.Sts2.Core.Saves.Runs;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Cards;
using Godot;
namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mldj() : ModCardTemplate(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
{
    private const int energyCost = 1;
    private const CardType type = CardType.Attack;
    private const CardRarity rarity = CardRarity.Common;
    private const TargetType targetType = TargetType.AnyOpponent;

    private const bool shouldShowInCardLibrary = true;

    /// <summary>
    /// Backs MaxUpgradeLevel and starts at 1. The saved property and SetMaxUpgradeLevel write this
    /// same field, so either one changes the cap the game reads.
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

    protected override HashSet<CardTag> CanonicalTags => [CardTag.Strike];

    public override IEnumerable<CardKeyword> CanonicalKeywords =>
    [
        MyKeywords.Mlfl
    ];

    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new DamageVar(6m, DamageProps.card)
    ];

    public override CardAssetProfile AssetProfile => new(
        "res://EVREVEL/ui/cards/mldj.png",
        null,
        GetFramePathByType(),
        null,
        null
    );

    /// <summary>
    /// 通过 CardType 获取对应的卡框路径
    /// </summary>
    private string GetFramePathByType()
    {
        // type is the constant Attack, so this always yields attack.png. The default arm returns
        // the same path anyway.
        return type switch
        {
            CardType.Attack        => "res://EVREVEL/ui/kakuang/attack.png",
            _  => "res://EVREVEL/ui/kakuang/attack.png"
        };
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // The attack needs a target, so a play without one throws here before any damage command
        // is built.
        ArgumentNullException.ThrowIfNull(cardPlay.Target, nameof(cardPlay.Target));

        // Reads the damage var's current base value, so after OnUpgrade the hit is 6 + 3 = 9.
        await DamageCmd.Attack(DynamicVars.Damage.BaseValue)
            .FromCard(this, cardPlay)
            .Targeting(cardPlay.Target)
            .WithHitFx("vfx/vfx_attack_slash")
            .Execute(choiceContext);
    }

    protected override void OnUpgrade()
    {
        DynamicVars.Damage.UpgradeValueBy(3m);
    }
}
