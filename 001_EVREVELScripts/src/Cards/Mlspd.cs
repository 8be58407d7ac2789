/*
 * Defines a status card for the EVREVEL pool with no upgrades, no dynamic variables and a fixed
 * skill frame, and it may not be generated by combat effects or modifiers.
 */
using System;
using System.Collections.Generic;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using EVREVEL.Scripts.Pools;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mlspd : ModCardTemplate
{
    // 不可升级卡牌，MaxUpgradeLevel 设为 0
    public override int MaxUpgradeLevel => 0;
    
    public override bool CanBeGeneratedInCombat => false;
    public override bool CanBeGeneratedByModifiers => false;
    
    // 没有动态变量
    protected override IEnumerable<DynamicVar> CanonicalVars => Array.Empty<DynamicVar>();

    public override CardAssetProfile AssetProfile => new(
        PortraitPath: "res://EVREVEL/ui/cards/mlspd.png",
        PackedPortraitPath: null,
        FramePath: "res://EVREVEL/ui/kakuang/skill.png" // 统一使用skill边框
    );

    /// <summary>
    /// Passes an energy cost of -1, status type and rarity, and no target, and hides the card from
    /// the card library.
    /// </summary>
    public Mlspd() : base(-1, CardType.Status, CardRarity.Status, TargetType.None, false)
    {
    }
}
