using MegaCrit.Sts2.Core.Models;

namespace Brinovik.BrinovikCode.Charaters;

/// <summary>
/// 纽娜（Brinovik）的卡池：BrinovikCard、TarotCard、AllInCard 的每个子类都通过 [Pool] 自动加入这里，
/// token、状态牌和塔罗牌也在其中，只靠 CanBeGeneratedInCombat 和稀有度挡在随机生成之外。
/// </summary>
public class BrinovikCardPool : CardPoolModel
{
}
