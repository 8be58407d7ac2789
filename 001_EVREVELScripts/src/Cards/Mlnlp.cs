/*
 * Declares a token power card with no dynamic variables that cannot be upgraded. It is excluded
 * from in-combat generation and from modifier generation, and it only carries its art and the
 * power frame.
 */
using System.Collections.Generic;
using Godot;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using STS2RitsuLib.Interop.AutoRegistration;
using MegaCrit.Sts2.Core.Assets;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Cards;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.ValueProps;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Nodes;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mlnlp : ModCardTemplate
{
    /// <summary>
    /// Fixed at zero, unlike the saved upgrade cap the other cards keep.
    /// </summary>
    public override int MaxUpgradeLevel => 0;
    
    public override bool CanBeGeneratedInCombat => false;
    public override bool CanBeGeneratedByModifiers => false;
    
    protected override IEnumerable<DynamicVar> CanonicalVars => [];

    public override CardAssetProfile AssetProfile => new(
        "res://EVREVEL/ui/cards/mlnlp.png",
        null,
        "res://EVREVEL/ui/kakuang/power.png"
    );

    /// <summary>
    /// Passes energy cost -1, Power type, Token rarity and no target. The final false sits where
    /// the other cards pass shouldShowInCardLibrary.
    /// </summary>
    public Mlnlp() 
        : base(-1, 
            CardType.Power, 
            CardRarity.Token,
            TargetType.None,
            false)
    {
    }
}
