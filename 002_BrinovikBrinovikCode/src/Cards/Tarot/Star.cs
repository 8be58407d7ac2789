/*
 * A zero-cost token attack that exhausts every card in its owner's draw pile, discard pile and
 * hand except itself, then deals one hit of 3 damage per card exhausted to the chosen enemy and
 * removes itself from combat. The calculated damage variable counts the same three piles for the
 * card text, while OnPlay counts from its own snapshots taken before any card moves.
 */
using System.Threading.Tasks;
using Brinovik.BrinovikCode.Extensions;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.ValueProps;
using System.Linq;

namespace Brinovik.BrinovikCode.Cards.Tarot;

/// <summary>
/// 星星
/// [攻击]
/// [虚影]
/// • 消耗你的抽牌堆、弃牌堆和手牌中的所有卡牌（不包括此牌）。
/// • 每消耗一张牌，造成3点伤害。
/// </summary>
public class Star : TarotCard
{
    public Star() : base(0, CardType.Attack, CardRarity.Token, TargetType.AnyEnemy)
    {
    }

    public override string PortraitPath => CardPortrait("Star.png");

    public override int MaxUpgradeLevel => 0;

    public override IEnumerable<CardKeyword> CanonicalKeywords => new List<CardKeyword> 
    { 
        BrinovikKeyword.VirtualImage
    };

    /// <summary>
    /// A base of 0 plus 3 extra damage per counted card drives the displayed damage.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars => new List<DynamicVar>
    {
        new CalculationBaseVar(0m),
        new ExtraDamageVar(3m),
        new CalculatedDamageVar(ValueProp.Move).WithMultiplier((card, _) =>
        {
            var drawPileCount = PileType.Draw.GetPile(card.Owner).Cards.Count;
            var discardPileCount = PileType.Discard.GetPile(card.Owner).Cards.Count;
            // This card is left out of the hand count because it is in the hand while its text is
            // shown.
            var handPileCount = PileType.Hand.GetPile(card.Owner).Cards.Count(c => c != card);
            var totalCards = drawPileCount + discardPileCount + handPileCount;
            return totalCards;
        })
    };

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        ArgumentNullException.ThrowIfNull(cardPlay.Target, nameof(cardPlay.Target));

        // The three piles are copied to lists first because each exhaust moves a card out of its
        // pile, and iterating the live pile would change under the loop.
        var drawPileCards = PileType.Draw.GetPile(Owner).Cards.ToList();
        var discardPileCards = PileType.Discard.GetPile(Owner).Cards.ToList();
        var handCards = PileType.Hand.GetPile(Owner).Cards.Where(c => c != this).ToList();

        var totalCards = drawPileCards.Count + discardPileCards.Count + handCards.Count;
        // For example, 5 draw, 2 discard and 3 other hand cards give 10 cards and one hit of 30
        // damage.
        var damage = totalCards * 3;

        foreach (var card in drawPileCards)
        {
            await CardCmd.Exhaust(choiceContext, card);
        }

        foreach (var card in discardPileCards)
        {
            await CardCmd.Exhaust(choiceContext, card);
        }

        foreach (var card in handCards)
        {
            await CardCmd.Exhaust(choiceContext, card);
        }

        // The animation and the single hit run only after every exhaust has finished.
        await BrinovikAnimHelper.PlayAttackAsync(Owner.Creature, 3.0f);

        await DamageCmd.Attack(damage)
            .FromCard(this)
            .Targeting(cardPlay.Target)
            .Execute(choiceContext);

        BrinovikAnimHelper.SwitchToIdle();

        // The card removes itself last. It was never in its own hand snapshot, so it is not
        // exhausted.
        await CardPileCmd.RemoveFromCombat(this);
    }
}
