/*
 * A zero-cost token skill that lets the player pick one card from their hand, exhausts it, and
 * then removes itself from combat.
 */
using System.Threading.Tasks;
using Brinovik.BrinovikCode.Extensions;
using MegaCrit.Sts2.Core.CardSelection;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using System.Linq;

namespace Brinovik.BrinovikCode.Cards.Tarot;

/// <summary>
/// 月亮
/// [技能]
/// [虚影]
/// • 从手牌中选择一张牌并[消耗]。
/// </summary>
public class Moon : TarotCard
{
    public Moon() : base(0, CardType.Skill, CardRarity.Token, TargetType.Self)
    {
    }

    public override string PortraitPath => CardPortrait("Moon.png");

    public override int MaxUpgradeLevel => 0;

    public override IEnumerable<CardKeyword> CanonicalKeywords => new List<CardKeyword> 
    { 
        BrinovikKeyword.VirtualImage
    };

    /// <summary>
    /// The card has no dynamic values, so its text has nothing to compute.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars => Array.Empty<DynamicVar>();

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // This uses the hand-for-discard selector with its discard prompt and a limit of one, and
        // passes this card as the source. The chosen card is then exhausted, not discarded.
        var selectedCard = (await CardSelectCmd.FromHandForDiscard(choiceContext, Owner, new CardSelectorPrefs(CardSelectorPrefs.DiscardSelectionPrompt, 1), null, this)).FirstOrDefault();

        if (selectedCard != null)
        {
            // When nothing is chosen, no card is exhausted and the card still removes itself.
            await CardCmd.Exhaust(choiceContext, selectedCard);
        }

        await CardPileCmd.RemoveFromCombat(this);
    }
}
