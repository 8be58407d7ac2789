/*
 * A zero-cost token skill that moves every card in its owner's exhaust pile onto the top of the
 * draw pile, then removes itself from combat.
 */
using System.Threading.Tasks;
using Brinovik.BrinovikCode.Extensions;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using System.Linq;

namespace Brinovik.BrinovikCode.Cards.Tarot;

/// <summary>
/// 太阳
/// [技能]
/// [虚影]
/// • 将你消耗堆中的所有卡牌放入你的抽牌堆。
/// </summary>
public class Sun : TarotCard
{
    public Sun() : base(0, CardType.Skill, CardRarity.Token, TargetType.Self)
    {
    }

    public override string PortraitPath => CardPortrait("Sun.png");

    public override int MaxUpgradeLevel => 0;

    public override IEnumerable<CardKeyword> CanonicalKeywords => new List<CardKeyword> 
    { 
        BrinovikKeyword.VirtualImage
    };

    protected override IEnumerable<DynamicVar> CanonicalVars => Array.Empty<DynamicVar>();

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        var exhaustPile = PileType.Exhaust.GetPile(Owner);
        // The exhaust pile is copied first because each Add moves a card out of it, which would
        // change the live pile during the loop.
        var cardsInExhaust = exhaustPile.Cards.ToList();

        foreach (var card in cardsInExhaust)
        {
            // Each card goes on top in turn, so the last card in the copied list ends up on top of
            // the draw pile.
            await CardPileCmd.Add(card, PileType.Draw, CardPilePosition.Top);
        }

        // Removal runs after the loop, so this card is not moved with the exhausted cards.
        await CardPileCmd.RemoveFromCombat(this);
    }
}
