/*
 * A one-energy Skill card that targets its own player and, when played, applies Mlxhlspower to the
 * owner's creature with the owner as the source. The amount comes from the "Power" dynamic
 * variable, which starts at 3 and rises by one on upgrade. The upgrade cap is an instance field
 * exposed through a saved property, so a value set with SetMaxUpgradeLevel is written to and
 * restored from the run save.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using System.Collections.Generic;
using System.Threading.Tasks;
using Godot;
using MegaCrit.Sts2.Core.Saves.Runs;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mlxhls : ModCardTemplate
{
    private const int energyCost = 1;
    private const CardType type = CardType.Skill;
    private const CardRarity rarity = CardRarity.Uncommon;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = true;
    private const int BasePowerAmount = 3;

    /// <summary>
    /// Backs both MaxUpgradeLevel and the saved property. It defaults to 1 and can be raised or
    /// lowered at runtime with SetMaxUpgradeLevel.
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

    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new IntVar("Power", BasePowerAmount)
    ];

    public override IEnumerable<CardKeyword> CanonicalKeywords => [ MyKeywords.Mlfl];

    protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
        [
            HoverTipFactory.FromPower<Mlxhlspower>()
        ];

    public override CardAssetProfile AssetProfile => new CardAssetProfile(
         PortraitPath: "res://EVREVEL/ui/cards/mlxhls.png",
         FramePath: GetFramePathByType()
     );

    // 根据卡牌类型返回对应的边框场景路径
    private string GetFramePathByType()
    {
        return type switch
        {
            CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
            CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
            CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
            CardType.Status => "res://EVREVEL/ui/kakuang/status.png",
            CardType.Quest => "res://EVREVEL/ui/kakuang/skill.png",
            _ => "res://EVREVEL/ui/kakuang/skill.png"
        };
    }
    public Mlxhls()
        : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
    {
    }


    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // The amount is read from the variable's BaseValue rather than a constant, so an upgrade
        // is reflected here. For example, one upgrade makes it 4.
        int applyAmount = (int)DynamicVars["Power"].BaseValue;
        await PowerCmd.Apply<Mlxhlspower>(
            choiceContext,
            Owner.Creature,
            applyAmount,
            Owner.Creature,
            this
        );
    }

    protected override void OnUpgrade()
    {
        // Each upgrade adds exactly one to the applied amount. With a higher cap, two upgrades
        // give 5.
        DynamicVars["Power"].UpgradeValueBy(1m);
    }
}
