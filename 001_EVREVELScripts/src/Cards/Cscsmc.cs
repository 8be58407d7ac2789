/*
 * Defines an uncommon power card costing 2. When played, it triggers the owner's cast animation
 * and then applies Cscsmcpower to the owner, with the owner also as the source. The stack amount
 * comes from the card's power dynamic var, which starts at 2. Upgrading lowers the canonical cost
 * by 1. The maximum upgrade level defaults to 1, is saved, and can be overridden through
 * SetMaxUpgradeLevel.
 */
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Saves.Runs;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Timeline;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using EVREVEL.Scripts.Pools;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
[RequireEpoch(typeof(EVREVELAscensionOneEpoch))]
public class Cscsmc : ModCardTemplate
{
    private const int energyCost = 2;
    private const CardType type = CardType.Power;
    private const CardRarity rarity = CardRarity.Uncommon;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = true;
    private int _maxUpgradeLevel = 1;
    [SavedProperty]
    public int SavedMaxUpgradeLevel { get => _maxUpgradeLevel; set => _maxUpgradeLevel = value; }

    public override int MaxUpgradeLevel => _maxUpgradeLevel;
    public void SetMaxUpgradeLevel(int value)
    {
        _maxUpgradeLevel = value;
    }
    /// <summary>
    /// The var is keyed by the power type, and OnPlay reads that same key for the amount to apply.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new PowerVar<Cscsmcpower>(2)
    ];
    public override IEnumerable<CardKeyword> CanonicalKeywords => [MyKeywords.Cspy];
    protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
    [
        // 为卡牌本身添加能力提示
        HoverTipFactory.FromPower<Cscsmcpower>()
    ];
    
    public override CardAssetProfile AssetProfile => new(
        "res://EVREVEL/ui/cards/cscsmc.png",
        null,
        GetFramePathByType(),
        null,
        null,
        null,
        "res://EVREVEL/scenes/cards/overlays/cspy.tscn"
    );
    private string GetFramePathByType()
    {
        return type switch
        {
            CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
            CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
            CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
        };
    }

    public Cscsmc() : base(
        energyCost,
        type,
        rarity,
        targetType,
        shouldShowInCardLibrary
    )
    {
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // 播放施法动画
        await CreatureCmd.TriggerAnim(Owner.Creature, "Cast", Owner.Character.CastAnimDelay);
        
        // 对玩家施加能力
        await PowerCmd.Apply<Cscsmcpower>(
            choiceContext,
            Owner.Creature,
            DynamicVars["Cscsmcpower"].BaseValue,
            Owner.Creature,  // 给自己施加增益
            this
        );
    }

    protected override void OnUpgrade()
    {
        // The guard keeps a zero-cost card from going negative. At the base cost of 2, the upgrade
        // makes it cost 1.
        if (EnergyCost.Canonical > 0)
        {
            EnergyCost.UpgradeBy(-1);
        }
    }
}
