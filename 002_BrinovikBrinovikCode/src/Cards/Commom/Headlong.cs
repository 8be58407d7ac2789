/*
 * A two-cost attack that deals 20 damage to one enemy, or 25 upgraded, and then exhausts one other
 * card from its owner's hand. The base card picks that card at random; the upgraded card lets the
 * player choose it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.CardSelection;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.ValueProps;

namespace Brinovik.BrinovikCode.Cards.Commom;
public class Headlong : BrinovikCard
{
    //名字    费用  类型     稀有度    目标
	public Headlong():base(2,CardType.Attack,CardRarity.Common,TargetType.AnyEnemy)
    {
    }
    public override string PortraitPath => CardPortrait("Headlong.png");

    // 描述变量
    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new DamageVar(20, DamageProps.card),
    ];
    
    protected override IEnumerable<IHoverTip> ExtraHoverTips => new List<IHoverTip>
    {
        HoverTipFactory.FromKeyword(CardKeyword.Exhaust)
    };
    
    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        await BrinovikAnimHelper.PlayAttackAsync(Owner.Creature);
        await DamageCmd.Attack(DynamicVars.Damage.BaseValue)
            .FromCard(this)
            .Targeting(cardPlay.Target)
            .Execute(choiceContext);
        BrinovikAnimHelper.SwitchToIdle();
        
        if (IsUpgraded)
        {
            // 消耗1张牌（玩家选择）- 创建选择参数
            var selectionPrompt = CardSelectorPrefs.ExhaustSelectionPrompt;
            // The selector asks for exactly 1 card, using the standard exhaust prompt.
            var prefs = new CardSelectorPrefs(selectionPrompt, 1);
            
            // 触发选择（会返回1张牌）
            var cardsSelected = await CardSelectCmd.FromHand(choiceContext, Owner, prefs, null, this);
            var selectedCard = cardsSelected.FirstOrDefault();
            // An empty selection gives null and is skipped, and this card is never exhausted by
            // its own effect.
            if (selectedCard != null && selectedCard != this)
            {
                await CardCmd.Exhaust(choiceContext, selectedCard);
            }
        }
        else
        {
            var handPile = PileType.Hand.GetPile(Owner);
            // This card is filtered out. If nothing else is in hand, the random branch does
            // nothing; a hand of this card plus two others gives two candidates.
            var otherCards = handPile.Cards.Where(c => c != this).ToList();
            if (otherCards.Count > 0)
            {
                // The random pick uses the run's combat card-selection random stream.
                var rng = Owner.RunState.Rng.CombatCardSelection;
                var cardToExhaust = rng.NextItem<CardModel>(otherCards);
                if (cardToExhaust != null)
                {
                    await CardCmd.Exhaust(choiceContext, cardToExhaust);
                }
            }
        }
    }

    protected override void OnUpgrade()
    {
        // 20 plus 5 gives 25 damage on upgrade.
        DynamicVars.Damage.UpgradeValueBy(5m);
    }
}
