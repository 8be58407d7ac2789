/*
 * Defines a 0-cost Uncommon Power card that applies Csdwpower to its owner, with the owner as
 * source, in the amount held by the Cards variable. The Cards base value is 1 and each upgrade
 * adds 1. The power preview hover tip reads the same value, so its description matches what OnPlay
 * will apply.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Gameplay;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Saves.Runs;
using MegaCrit.Sts2.Core.Models;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Cards;
[RegisterCard(typeof(EvrevelCardPool))]
public class Csdw : ModCardTemplate
{
    const int energyCost = 0;
    static readonly CardType type = CardType.Power;
    static readonly CardRarity rarity = CardRarity.Uncommon;
    static readonly TargetType targetType = TargetType.Self;
    const bool shouldShowInCardLibrary = true;



    /// <summary>
    /// Reads and writes the field behind MaxUpgradeLevel, whose default of 1 is replaced by any
    /// restored or set value.
    /// </summary>
    [SavedProperty]
    public int SavedMaxUpgradeLevel
    {
        get => _maxUpgradeLevel;
        set => _maxUpgradeLevel = value;
    }
    int _maxUpgradeLevel = 1;
    
    public override int MaxUpgradeLevel => _maxUpgradeLevel;
    
    public void SetMaxUpgradeLevel(int value)
    {
        _maxUpgradeLevel = value;
    }

    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new CardsVar(1)
    ];

    protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
    [
        CreatePowerPreviewHoverTip(),
        new HoverTip(new LocString("static_hover_tips", "EVREVEL-CSDW-EXTRA.title"), new LocString("static_hover_tips", "EVREVEL-CSDW-EXTRA.description")),
    ];
    /// <summary>
    /// Builds the tip from the power model plus its localized description, filling Amount with the
    /// current Cards base value cast to int, for example 2 after one upgrade.
    /// </summary>
    private IHoverTip CreatePowerPreviewHoverTip()
    {
        var power = ModelDb.Power<Csdwpower>();
        LocString description = new LocString("powers", "EVREVEL_POWER_CSDWPOWER.description");
        description.Add("Amount", (int)DynamicVars.Cards.BaseValue);
        return new HoverTip(power, description.GetFormattedText());
    }

    public override CardAssetProfile AssetProfile =>
        new(
            PortraitPath: "res://EVREVEL/ui/cards/csdw.png",
            FramePath: "res://EVREVEL/ui/kakuang/skill.png"
        );

    public Csdw() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
    {
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // Passes the decimal base value directly, not the int cast used in the tip text.
        await PowerCmd.Apply<Csdwpower>(
            choiceContext,
            Owner.Creature,
            DynamicVars.Cards.BaseValue,
            Owner.Creature,
            this
        );
    }

    protected override void OnUpgrade()
    {
        DynamicVars.Cards.UpgradeValueBy(1m);
    }
}
