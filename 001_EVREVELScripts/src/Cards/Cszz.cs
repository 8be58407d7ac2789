/*
 * A zero-cost, self-targeted Skill that stays out of the card library and carries Exhaust,
 * Ethereal and Cspy. Playing it draws DrawCount cards, applies one stack of Cszzpower to the
 * owner, and grants 2 mana if the owner holds the Ysml relic. Ending the turn with it still in
 * hand also grants 2 mana. Its upgrade cap lives in one field that the saved property,
 * MaxUpgradeLevel and SetMaxUpgradeLevel all share.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MegaCrit.Sts2.addons.mega_text;
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Logging;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Cards;
using MegaCrit.Sts2.Core.Nodes.Cards;
using MegaCrit.Sts2.Core.Nodes.Cards.Holders;
using MegaCrit.Sts2.Core.Saves.Runs;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Relics;
using STS2RitsuLib;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(Pools.EvrevelCardPool))]
public class Cszz : ModCardTemplate
{
    private const int energyCost = 0;
    private const CardType type = CardType.Skill;
    private const CardRarity rarity = CardRarity.Special;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = false;
    private const int BaseDrawCount = 2;

    /// <summary>
    /// Upgrade cap, 1 by default. The saved property, the MaxUpgradeLevel override and
    /// SetMaxUpgradeLevel all read or write this one field, so a restored or set value changes the
    /// cap directly.
    /// </summary>
    private int _maxUpgradeLevel = 1;

    [SavedProperty]
    public int SavedMaxUpgradeLevel
    {
        get => _maxUpgradeLevel;
        set => _maxUpgradeLevel = value;
    }

    public override int MaxUpgradeLevel => _maxUpgradeLevel;

    public void SetMaxUpgradeLevel(int value) => _maxUpgradeLevel = value;

    /// <summary>
    /// Turns on the turn-end-in-hand hook, so OnTurnEndInHand runs when a turn ends with this card
    /// still in hand.
    /// </summary>
    public override bool HasTurnEndInHandEffect => true;

    public override IEnumerable<CardKeyword> CanonicalKeywords =>
    [
        CardKeyword.Exhaust,
        CardKeyword.Ethereal,
        MyKeywords.Cspy
    ];

    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new IntVar("DrawCount", BaseDrawCount)
    ];

    protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
    [
        HoverTipFactory.FromPower<Cszzpower>()
    ];

    public override CardAssetProfile AssetProfile => new(
        PortraitPath: "res://EVREVEL/ui/cards/cszz.png",
        FramePath: GetFramePathByType(),
        OverlayScenePath: "res://EVREVEL/scenes/cards/overlays/cspy.tscn");

    /// <summary>
    /// type is the Skill constant, so this resolves to the skill frame. The throw arm is reached
    /// only by a type with no listed frame.
    /// </summary>
    private string GetFramePathByType() =>
        type switch
        {
            CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
            CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
            CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
            _ => throw new System.ArgumentOutOfRangeException()
        };

    public Cszz() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
    {
    }

    private bool HasYsmlRelic()
    {
        Ysml? ysmlRelic = Owner.GetRelic<Ysml>();
        return ysmlRelic != null;
    }

    protected override async Task OnTurnEndInHand(PlayerChoiceContext choiceContext)
    {
        await ManaConstants.GainMana(Owner, 2);
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // Reads the var's BaseValue rather than the constant so upgrades count: 2 at base and 3
        // after OnUpgrade adds 1. The cast drops any fraction.
        int drawCount = (int)DynamicVars["DrawCount"].BaseValue;
        await CardPileCmd.Draw(choiceContext, drawCount, Owner);
        await PowerCmd.Apply<Cszzpower>(choiceContext, Owner.Creature, 1m, Owner.Creature, this);
        // The mana bonus comes after the draw and the power, and it is skipped entirely without
        // Ysml.
        if (HasYsmlRelic())
        {
            await ManaConstants.GainMana(Owner, 2);
        }
    }

    protected override void OnUpgrade()
    {
        DynamicVars["DrawCount"].UpgradeValueBy(1m);
    }
}
