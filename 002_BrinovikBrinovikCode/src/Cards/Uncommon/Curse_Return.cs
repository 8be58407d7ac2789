/*
 * Skill that counts Curse cards in the owner's draw pile, hand and discard pile. It then applies
 * that count times the Curse_Power variable to the chosen enemy as Curse_Power stacks. The exhaust
 * pile is not counted. Upgrading adds Retain and leaves the per-curse amount at 1.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.HoverTips;
using Brinovik.BrinovikCode.Cards.Status;
using Brinovik.BrinovikCode.Powers;

namespace Brinovik.BrinovikCode.Cards.Uncommon;

/// <summary>
/// 诅咒回归：目标获得<see cref="Curse_Power"/>。
/// 层数 = 当前该角色（抽牌堆 + 手牌 + 弃牌堆）中诅咒牌总数 × 每张获得的层数（Power 数值）。
/// </summary>
public class Curse_Return : BrinovikCard
{
    public Curse_Return() : base(
        cost: 1,
        type: CardType.Skill,
        rarity: CardRarity.Uncommon,
        target: TargetType.AnyEnemy)
    {
    }
    // （该构造函数设置了这张卡的基本信息：费用为 1，属于技能牌类型，罕见，指向任意敌人。）

    public override string PortraitPath => CardPortrait("CurseReturn.png");
    // （该函数返回了这张卡牌的图片文件路径。该文本的名字实际上位于空间定义，即 CustomCardModel 中。）

    protected override IEnumerable<DynamicVar> CanonicalVars => new DynamicVar[]
    {
        new PowerVar<Curse_Power>(1m)
    };
    // （该函数构造出了一个“动态变量”，名为 Curse_Power，初始值为 1。）

    protected override IEnumerable<IHoverTip> ExtraHoverTips => new List<IHoverTip>
    {
        HoverTipFactory.FromPower<Curse_Power>(),
        HoverTipFactory.FromCard<Curse>()
    };

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        System.ArgumentNullException.ThrowIfNull(cardPlay.Target, nameof(cardPlay.Target));

        int curseCount = 0;
        // Counts by type, so only instances of Curse count and other curse-like cards do not.
        curseCount += PileType.Draw.GetPile(Owner).Cards.Count(c => c is Curse);
        curseCount += PileType.Hand.GetPile(Owner).Cards.Count(c => c is Curse);
        curseCount += PileType.Discard.GetPile(Owner).Cards.Count(c => c is Curse);

        // With no curses, nothing is applied, but the play still happens.
        if (curseCount == 0) return;

        int layerPerCurse = DynamicVars["Curse_Power"].IntValue;
        // Example: two curses in the draw pile and one in hand, at 1 per curse, give 3 stacks.
        int totalLayers = curseCount * layerPerCurse;

        await PowerCmd.Apply<Curse_Power>(
            choiceContext,
            cardPlay.Target,
            totalLayers,
            Owner.Creature,
            this);
    }

    protected override void OnUpgrade()
    {
        // Retain keeps the card in hand at end of turn so it can wait for more curses.
        AddKeyword(CardKeyword.Retain);
    }
}
