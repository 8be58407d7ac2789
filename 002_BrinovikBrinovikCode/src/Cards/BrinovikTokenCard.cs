using MegaCrit.Sts2.Core.Entities.Cards;

namespace Brinovik.BrinovikCode.Cards;

/// <summary>
/// 纽娜的令牌卡基类，只能通过其他卡牌的效果得到，普通对战中无法获得。
/// </summary>
public abstract class BrinovikTokenCard : BrinovikCard
{
    /// <summary>
    /// Token cards inherit pool registration from BrinovikCard; only CanBeGeneratedInCombat below
    /// keeps them out of random in-combat generation.
    /// </summary>
    protected BrinovikTokenCard(int cost, CardType type, CardRarity rarity, TargetType target)
        : base(cost, type, rarity, target)
    {
    }

    /// <summary>
    /// The same constructor for the tokens that name the cost energyCost.
    /// </summary>
    protected BrinovikTokenCard(CardType type, CardRarity rarity, TargetType target, int energyCost)
        : this(energyCost, type, rarity, target)
    {
    }

    /// <summary>
    /// 这个值为 false，这张卡不会被战斗中随机生成卡牌的效果选中。
    /// </summary>
    public override bool CanBeGeneratedInCombat => false;
}
