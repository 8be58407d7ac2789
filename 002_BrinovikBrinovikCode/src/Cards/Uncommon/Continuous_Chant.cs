/*
 * Skill that lets the owner choose up to two Skill cards from their draw pile on a grid screen and
 * moves the chosen ones into the hand. Upgrading adds Innate instead of changing any number.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.CardSelection;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;

namespace Brinovik.BrinovikCode.Cards.Uncommon;

/// <summary>
/// 连续颂唱：从抽牌堆中任选 2 张技能牌加入手牌。
/// </summary>
public class Continuous_Chant : BrinovikCard
{
    public Continuous_Chant() : base(
        cost: 1,
        type: CardType.Skill,
        rarity: CardRarity.Uncommon,
        target: TargetType.Self)
    {
    }
    // （该构造函数设置了这张卡的基本信息：费用为 1，属于技能牌类型，罕见，指向自身。）

    public override string PortraitPath => CardPortrait("ContinuousChant.png");
    // （该函数返回了这张卡牌的图片文件路径。该文本的名字实际上位于空间定义，即 CustomCardModel 中。）

    protected override IEnumerable<DynamicVar> CanonicalVars => System.Array.Empty<DynamicVar>();
    // （这张卡没有动态变量。）

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        var drawPile = PileType.Draw.GetPile(Owner);
        var skillCards = drawPile.Cards
            .Where(c => c.Type == CardType.Skill)
            .ToList();

        // With no Skill in the draw pile, the card ends here without opening a selection screen.
        if (skillCards.Count == 0) return;

        // Caps the pick at what exists: one Skill in the draw pile gives selectCount 1, and five
        // give 2.
        int selectCount = System.Math.Min(2, skillCards.Count);
        var prefs = new CardSelectorPrefs(SelectionScreenPrompt, selectCount);
        var selected = (await CardSelectCmd.FromSimpleGrid(choiceContext, skillCards, Owner, prefs))
            .ToList();

        // If the selection returns nothing, no card moves.
        if (selected.Count == 0) return;

        foreach (var card in selected)
        {
            await CardPileCmd.Add(card, PileType.Hand);
            // （这一句：将每张选中的卡牌回收至手牌牌堆中。）
        }
    }

    protected override void OnUpgrade()
    {
        // Innate makes the card start in the opening hand; the effect itself is unchanged.
        AddKeyword(CardKeyword.Innate);
    }
}
