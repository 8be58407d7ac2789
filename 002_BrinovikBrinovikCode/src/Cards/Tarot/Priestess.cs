/*
 * A zero-cost token skill that lets the player choose one card from their exhaust pile, puts it on
 * top of the hand, and then removes itself from combat.
 */
using System.Threading.Tasks;
using Brinovik.BrinovikCode.Extensions;
using MegaCrit.Sts2.Core.CardSelection;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using System.Linq;

namespace Brinovik.BrinovikCode.Cards.Tarot;

/// <summary>
/// 女祭司
/// [技能]
/// [虚影]
/// • 选择你消耗堆中的一张牌，并将其放入你的手牌。
/// </summary>
public class Priestess : TarotCard
{
    public Priestess() : base(0, CardType.Skill, CardRarity.Token, TargetType.Self)
    {
    }

    public override string PortraitPath => CardPortrait("Priestess.png");

    public override int MaxUpgradeLevel => 0;

    public override IEnumerable<CardKeyword> CanonicalKeywords => new List<CardKeyword> 
    { 
        BrinovikKeyword.VirtualImage
    };

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        var prefs = new CardSelectorPrefs(SelectionScreenPrompt, 1);
        var pile = PileType.Exhaust.GetPile(Owner);
        // The grid lists the whole exhaust pile, and the prefs allow exactly one pick under the
        // card's own prompt.
        IEnumerable<CardModel> cardselected = await CardSelectCmd.FromSimpleGrid(choiceContext, pile.Cards, Owner, prefs);
        // An empty selection gives null, so no card is moved, but removal below still happens.
        var card = cardselected.FirstOrDefault();

        if (card != null)
        {
            await CardPileCmd.Add(card, PileType.Hand, CardPilePosition.Top);
        }

        // Removal comes after the move, so this card is never among the exhaust cards it offers.
        await CardPileCmd.RemoveFromCombat(this);
    }
}
