using BaseLib.Abstracts;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Localization;
using Brinovik.BrinovikCode.Charaters;
using Brinovik.BrinovikCode.Config;

namespace Brinovik.BrinovikCode.Cards;

/// <summary>
/// 孤注一掷系列卡牌的基类。
/// </summary>
[BaseLib.Utils.Pool(typeof(BrinovikCardPool))]
public abstract class AllInCard : CustomCardModel
{
    /// <summary>
    /// Passes showInCardLibrary and autoAdd as true, so every subclass appears in the card library
    /// and is registered in the Brinovik card pool without any extra setup.
    /// </summary>
    protected AllInCard(int cost, CardType type, CardRarity rarity, TargetType target)
        : base(cost, type, rarity, target, showInCardLibrary: true, autoAdd: true)
    {
    }

    /// <summary>
    /// 卡图路径：../../Godot/assets/img/portrait/cards/&lt;文件名&gt;
    /// </summary>
    protected static string CardPortrait(string imageName) =>
        BrinovikConfig.GetCardPortraitPath(imageName);
}
