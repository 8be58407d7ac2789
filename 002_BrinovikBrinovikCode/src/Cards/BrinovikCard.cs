using BaseLib.Abstracts;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Localization;
using Brinovik.BrinovikCode.Charaters;
using Brinovik.BrinovikCode.Config;

namespace Brinovik.BrinovikCode.Cards;

/// <summary>
/// 纽娜（Brinovik）系列普通卡牌的基类。
/// 这个基类描述了这张卡牌在游戏中的基本外观、费用、稀有度。
/// </summary>
[BaseLib.Utils.Pool(typeof(BrinovikCardPool))]
public abstract class BrinovikCard : CustomCardModel
{
    /// <summary>
    /// Every Brinovik card funnels through here, so changing these flags changes library visibility
    /// and pool registration for all cards that derive from this class.
    /// </summary>
    protected BrinovikCard(int cost, CardType type, CardRarity rarity, TargetType target)
        // base 的意思是它父类的构造函数。
        // 在这里就是让 CustomCardModel 的构造函数来设置 cost / type / rarity / target，并且将 showInCardLibrary 和 autoAdd 都设置成 true
        : base(cost, type, rarity, target, showInCardLibrary: true, autoAdd: true)
    {
    }

    /// <summary>
    /// The same constructor for the cards that name the cost energyCost.
    /// </summary>
    protected BrinovikCard(CardType type, CardRarity rarity, TargetType target, int energyCost)
        : this(energyCost, type, rarity, target)
    {
    }

    /// <summary>
    /// 卡图路径：../../Godot/assets/img/portrait/cards/&lt;文件名&gt;
    /// </summary>
    protected static string CardPortrait(string imageName) =>
        BrinovikConfig.GetCardPortraitPath(imageName);
}
