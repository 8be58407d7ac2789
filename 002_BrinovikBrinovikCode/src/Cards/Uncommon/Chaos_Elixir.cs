/*
 * Skill that auto-plays cards from the top of the owner's draw pile, as many as the UseCards
 * variable says: 1 at base and 2 upgraded.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Localization.DynamicVars;

namespace Brinovik.BrinovikCode.Cards.Uncommon;

/// <summary>
/// 混乱药剂：从抽牌堆顶施展 X（升级后 X 更高）张牌，施展的牌会被消耗。
/// 复用原版的 <see cref="CardPileCmd.AutoPlayFromDrawPile"/>。
/// </summary>
public class Chaos_Elixir : BrinovikCard
{
    public Chaos_Elixir() : base(
        cost: 1,
        type: CardType.Skill,
        rarity: CardRarity.Uncommon,
        target: TargetType.Self)
    {
    }
    // （该构造函数设置了这张卡的基本信息：费用为 1，属于技能牌类型，罕见，指向自身。）

    public override string PortraitPath => CardPortrait("ChaosElixir.png");
    // （该函数返回了这张卡牌的图片文件路径。该文本的名字实际上位于空间定义，即 CustomCardModel 中。）

    protected override IEnumerable<DynamicVar> CanonicalVars => new DynamicVar[]
    {
        new DynamicVar("UseCards", 1m)
    };
    // （该函数构造出了一个“动态变量”，名为 UseCards，初始值为 1。）

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // forceExhaust sends every auto-played card to the exhaust pile after it resolves instead
        // of its usual destination, so those cards leave the deck for this combat.
        await CardPileCmd.AutoPlayFromDrawPile(
            choiceContext,
            Owner,
            DynamicVars["UseCards"].IntValue,
            CardPilePosition.Top,
            forceExhaust: true);
    }

    protected override void OnUpgrade()
    {
        // UseCards goes from 1 to 2, so an upgraded play fires the top two cards.
        DynamicVars["UseCards"].UpgradeValueBy(1m);
    }
}
