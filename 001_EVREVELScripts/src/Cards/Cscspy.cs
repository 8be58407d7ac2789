/*
 * Defines a zero-cost common skill with three steps that run in order. It first raises the owner's
 * Mlyq power up to 3, never lowering it. It then adds Cszz cards to the owner's draw pile, 3 of
 * them, or 4 after upgrading. Finally it shuffles the draw pile, so the added cards are mixed in
 * rather than left where they were placed. Each step is awaited before the next begins.
 */
using System.Linq;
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

/// <summary>
/// 此锵慝语
/// - 能量消耗 0
/// - 技能牌
/// - 效果：将冥想度提升到 3；
///         将 3 张【咒枪意念】加入你的抽牌堆（升级后 4 张）；
///         重洗抽牌堆。
/// </summary>
[RegisterCard(typeof(EvrevelCardPool))]
[RequireEpoch(typeof(EVREVELVictoryEpoch))]
public class Cscspy : ModCardTemplate
{
    // 基础信息
    private const int energyCost = 0;
    private const CardType type = CardType.Skill;
    private const CardRarity rarity = CardRarity.Common;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = true;

    // 数值
    private const int BaseAmount = 3;     // 加入抽牌堆的张数
    private const int TargetYqAmount = 3; // 目标冥想层数

    /// <summary>
    /// Backs MaxUpgradeLevel. It defaults to 1, is saved through SavedMaxUpgradeLevel and can be
    /// changed with SetMaxUpgradeLevel.
    /// </summary>
    private int _maxUpgradeLevel = 1;
    [SavedProperty]
    public int SavedMaxUpgradeLevel { get => _maxUpgradeLevel; set => _maxUpgradeLevel = value; }

    public override int MaxUpgradeLevel => _maxUpgradeLevel;
    public void SetMaxUpgradeLevel(int value)
    {
        _maxUpgradeLevel = value;
    }

    // 动态变量
    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new CardsVar(BaseAmount),
        new IntVar("YqTarget", TargetYqAmount)
    ];

    // 关键词
    public override IEnumerable<CardKeyword> CanonicalKeywords => [MyKeywords.Cspy];

    // 悬浮提示（【咒枪意念】）
    protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
    [
        HoverTipFactory.FromCard<Cszz>()
    ];

    public override CardAssetProfile AssetProfile => new(
        "res://EVREVEL/ui/cards/cscspy.png",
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

    // 构造
    public Cscspy() : base(
        energyCost,
        type,
        rarity,
        targetType,
        shouldShowInCardLibrary
    )
    {
    }

    private async Task RaiseYqToTarget(PlayerChoiceContext choiceContext)
    {
        // 将冥想度提升到 3（只增不减）
        int currentYq = Owner.Creature.GetPowerAmount<Mlyq>();
        // Only the shortfall is applied. At 1 stack, 2 are added to reach 3; at 4 stacks, needGain
        // is -1 and nothing changes.
        int needGain = TargetYqAmount - currentYq;
        if (needGain > 0)
        {
            await PowerCmd.Apply<Mlyq>(choiceContext, Owner.Creature, needGain, Owner.Creature, this);
        }
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // Step 1: 将冥想度提升到3
        await RaiseYqToTarget(choiceContext);

        // Read from the Cards var at play time, so the upgrade's +1 turns 3 into 4.
        int addCount = (int)DynamicVars.Cards.BaseValue;
        // The cards are created directly in the Draw pile for the owner and previewed.
        await CardPileCmd.AddToCombatAndPreview<Cszz>(
            new[] { Owner.Creature },
            PileType.Draw,
            addCount,
            Owner);

        // Runs after the cards are added, so the shuffle includes them.
        await CardPileCmd.Shuffle(choiceContext, Owner);
    }

    protected override void OnUpgrade()
    {
        // This is the only upgrade effect; the energy cost stays 0.
        DynamicVars.Cards.UpgradeValueBy(1m);
    }
}
