/*
 * Defines a one-cost Power card. When played, it runs the cast animation and then gives its owner
 * one stack of Csapower, unless the owner already has Csapower or Csbpower, in which case nothing
 * is applied. Because of that check, a second play of this card adds no further Csapower, and no
 * play adds it while Csbpower is present. The card carries the Cspy keyword and overlay, and
 * upgrading only lowers its cost.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.DevConsole;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.Saves.Runs;
using EVREVEL.Scripts;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.DynamicVars;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using STS2RitsuLib.Scaffolding.Content;
using STS2RitsuLib.Interop.AutoRegistration;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Csxnss()
    : ModCardTemplate(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
{
    private const int energyCost = 1;
    private const CardType type = CardType.Power;
    private const CardRarity rarity = CardRarity.Uncommon;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = true;

    /// <summary>
    /// The saved property, MaxUpgradeLevel and SetMaxUpgradeLevel all read or write the one field
    /// _maxUpgradeLevel, which starts at 1.
    /// </summary>
    [SavedProperty] public int SavedMaxUpgradeLevel { get => _maxUpgradeLevel; set => _maxUpgradeLevel = value; }

    private int _maxUpgradeLevel = 1;
    
    public override int MaxUpgradeLevel => _maxUpgradeLevel;

    public void SetMaxUpgradeLevel(int value)
    {
        _maxUpgradeLevel = value;
    }
    
    /// <summary>
    /// The list is empty, so this card adds no hover tips of its own.
    /// </summary>
    protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
    [
    ];

    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new EdbhVar(1)
    ];
    
    public override IEnumerable<CardKeyword> CanonicalKeywords =>
    [
        MyKeywords.Cspy
    ];
    
    public override CardAssetProfile AssetProfile => new(
    	portraitPath: "res://EVREVEL/ui/cards/csxnss.png",
    	framePath: GetFramePathByType(),
    	overlayScenePath: "res://EVREVEL/scenes/cards/overlays/cspy.tscn"
    );

    /// <summary>
    /// type is a constant Power, so this always resolves to the power frame.
    /// </summary>
    private string GetFramePathByType() => type switch
    {
        CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
        CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
        CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
        _ => "res://EVREVEL/ui/cardframe.png"
    };

    /// <summary>
    /// The animation is awaited first, so it still plays when the power check below ends the play
    /// early.
    /// </summary>
    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        await CreatureCmd.TriggerAnim(
            Owner.Creature, 
            "Cast", 
            Owner.Character.CastAnimDelay);
            
        // Either power blocks the apply, and the method returns without touching the owner's
        // powers.
        if (Owner.Creature.HasPower<Csapower>() || Owner.Creature.HasPower<Csbpower>())
        {
            return;
        }
        
        // The amount is fixed at 1, with the owner as both target and source and this card as the
        // cause.
        await PowerCmd.Apply<Csapower>(
            choiceContext,
            Owner.Creature,
            1,
            Owner.Creature,
            this);
            
    }

    /// <summary>
    /// The cost goes from 1 to 0 on upgrade; the guard only stops a cost already at 0 from going
    /// negative.
    /// </summary>
    protected override void OnUpgrade()
    {
        if (EnergyCost.Canonical > 0)
        {
            EnergyCost.UpgradeBy(-1);
        }
    }
}
