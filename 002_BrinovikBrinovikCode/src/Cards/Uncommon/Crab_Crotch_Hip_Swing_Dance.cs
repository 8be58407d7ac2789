/*
 * Skill that first applies CrabCrotchHipSwingDancePower to every hittable enemy, using
 * StrengthLoss (8, or 11 upgraded) as the amount. It then asks the owner to pick one card in hand
 * and transforms that card into an Estrus card. The hover tips show Estrus and Strength so the
 * player sees both before playing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.CardSelection;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.Nodes.CommonUi;
using Brinovik.BrinovikCode.Cards.Status;
using Brinovik.BrinovikCode.Powers;

namespace Brinovik.BrinovikCode.Cards.Uncommon;

/// <summary>
/// 螃蟹叉腰提臀舞：为所有敌人施加 <see cref="CrabCrotchHipSwingDancePower"/>。
/// 然后从手牌中任选一张卡，将其转化为<see cref="Estrus"/>。
/// </summary>
public class Crab_Crotch_Hip_Swing_Dance : BrinovikCard
{
    public Crab_Crotch_Hip_Swing_Dance() : base(
        cost: 1,
        type: CardType.Skill,
        rarity: CardRarity.Uncommon,
        target: TargetType.AllEnemies)
    {
    }
    // （该构造函数设置了这张卡的基本信息：费用为 1，属于技能牌类型，罕见，指向所有敌人。）

    public override string PortraitPath => CardPortrait("CrabCrotchHipSwingDance.png");
    // （该函数返回了这张卡牌的图片文件路径。该文本的名字实际上位于空间定义，即 CustomCardModel 中。）

    protected override IEnumerable<DynamicVar> CanonicalVars => new DynamicVar[]
    {
        new DynamicVar("StrengthLoss", 8m)
    };
    // （该函数构造出了一个“动态变量”，名为 StrengthLoss，初始值为 8。）

    protected override IEnumerable<IHoverTip> ExtraHoverTips => new List<IHoverTip>
    {
        HoverTipFactory.FromCard<Estrus>(),
        HoverTipFactory.FromPower<StrengthPower>()
    };

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // HittableEnemies is read once per play, so enemies that cannot be hit at that moment get
        // no power.
        foreach (var enemy in CombatState.HittableEnemies)
        {
            await PowerCmd.Apply<CrabCrotchHipSwingDancePower>(
                choiceContext,
                enemy,
                DynamicVars["StrengthLoss"].BaseValue,
                Owner.Creature,
                this);
        }

        // Excludes this card so the check below only sees other cards; if this is the only card in
        // hand, the transform step is skipped.
        var handCards = PileType.Hand.GetPile(Owner).Cards
            .Where(c => c != this)
            .ToList();
        
        if (handCards.Count > 0)
        {
            // One card is chosen with the standard transform prompt; the hand selection itself is
            // not filtered by the list above.
            var prefs = new CardSelectorPrefs(CardSelectorPrefs.TransformSelectionPrompt, 1);
            var selectedCard = (await CardSelectCmd.FromHand(
                choiceContext,
                Owner,
                prefs,
                filter: null,
                source: this))
                .FirstOrDefault();

            if (selectedCard != null)
            {
                // The chosen card is replaced by Estrus and shown in a horizontal preview.
                await CardCmd.TransformTo<Estrus>(selectedCard, CardPreviewStyle.HorizontalLayout);
            }
        }
    }

    protected override void OnUpgrade()
    {
        DynamicVars["StrengthLoss"].UpgradeValueBy(3m);
    }
}
