/*
 * Base for tarot cards: it registers each subclass in the Brinovik pool and card library, and
 * keeps them out of random in-combat generation.
 */
using BaseLib.Abstracts;
using MegaCrit.Sts2.Core.Entities.Cards;
using Brinovik.BrinovikCode.Charaters;
using Brinovik.BrinovikCode.Config;

namespace Brinovik.BrinovikCode.Cards;

/// <summary>
/// 塔罗牌卡牌的基类。
/// 特征：必须无法随机到
/// </summary>
[BaseLib.Utils.Pool(typeof(BrinovikCardPool))]
public abstract class TarotCard : CustomCardModel
{
    protected TarotCard(int cost, CardType type, CardRarity rarity, TargetType target)
        : base(cost, type, rarity, target, showInCardLibrary: true, autoAdd: true)
    {
    }

    /// <summary>
    /// False stops tarot cards from being picked by random in-combat card generation.
    /// </summary>
    public override bool CanBeGeneratedInCombat => false;

    /// <summary>
    /// 卡图路径：../../Godot/assets/img/portrait/cards/&lt;文件名&gt;
    /// </summary>
    protected static string CardPortrait(string imageName) =>
        BrinovikConfig.GetCardPortraitPath(imageName);
}
