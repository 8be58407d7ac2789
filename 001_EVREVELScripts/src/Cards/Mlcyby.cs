/*
 * Defines a one-energy basic Power card that targets its owner. Playing it runs the owner's
 * "yqact" animation and then applies Mlxjtz to the owner by the current apply amount. That amount
 * lives in a field that OnPlay and the ApplyAmount dynamic var both read, and OnUpgrade raises
 * both together so the card text matches the effect. The upgrade limit is a field exposed through
 * a saved property so it persists with run saves, and SetMaxUpgradeLevel can change it at runtime.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Timeline;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using MegaCrit.Sts2.Core.Saves.Runs;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Localization.DynamicVars;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
[RequireEpoch(typeof(EVREVELCardEpoch))]
public class Mlcyby : ModCardTemplate
{
    /// <summary>
    /// Starts at 1, so by default the card can be upgraded once; MaxUpgradeLevel reads this field,
    /// and both the saved property and SetMaxUpgradeLevel write it.
    /// </summary>
    private int _maxUpgradeLevel = 1;
    private int _applyAmount = BaseApplyAmount;
    private const int BaseApplyAmount = 1; // 基础值

    [SavedProperty]
    public int SavedMaxUpgradeLevel
    {
        get => _maxUpgradeLevel;
        set => _maxUpgradeLevel = value;
    }

    public override int MaxUpgradeLevel => _maxUpgradeLevel;

    public void SetMaxUpgradeLevel(int value) => _maxUpgradeLevel = value;

    /// <summary>
    /// The mana-reward variable is fixed at 0 here and mainly carries the shared tooltip;
    /// ApplyAmount is seeded from the field's current value.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        (
            new DynamicVar("EVREVEL-MLCYBY-MANA-REWARD", 0m)
        ).WithSharedTooltip("EVREVEL-MLCYBY-EXTRA", "static_hover_tips"),
        new IntVar("ApplyAmount", _applyAmount)
    ];

    public override IEnumerable<CardKeyword> CanonicalKeywords =>
        [
            MyKeywords.Yqtx
        ];

    protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
    [
        HoverTipFactory.FromPower<Mlxjtz>()
    ];
    public override CardAssetProfile AssetProfile => new(
        PortraitPath: "res://EVREVEL/ui/cards/mlcyby.png",
        FramePath: this.GetFramePathByType()
    );
    private string GetFramePathByType() => type switch
    {
        CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
        CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
        CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
        _ => "res://EVREVEL/ui/kakuang/common.png"
    };

    public Mlcyby() : base(
        energyCost,
        type,
        rarity,
        targetType,
        shouldShowInCardLibrary)
    {
    }

    private const int energyCost = 1;
    private const CardType type = CardType.Power;
    private const CardRarity rarity = CardRarity.Basic;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = true;

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        await CreatureCmd.TriggerAnim(Owner.Creature, "yqact", Owner.Character.CastAnimDelay);
        await PowerCmd.Apply<Mlxjtz>(choiceContext, Owner.Creature, _applyAmount, Owner.Creature, this);
    }

    protected override void OnUpgrade()
    {
        // Each upgrade adds one: 1 at base, 2 after one upgrade. The var is synced so the
        // displayed number equals what OnPlay applies.
        _applyAmount += 1;
        DynamicVars["ApplyAmount"].BaseValue = _applyAmount;
    }
}
