/*
 * A zero-cost token skill that lets the player choose one card from their draw pile, puts it on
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
/// 魔术师
/// [技能]
/// [虚影]
/// • 从抽牌堆中选择一张牌，并将其放入手牌。
/// </summary>
public class Magician : TarotCard
{
    public Magician() : base(0, CardType.Skill, CardRarity.Token, TargetType.Self)
    {
    }

    public override string PortraitPath => CardPortrait("Magician.png");

    public override int MaxUpgradeLevel => 0;

    public override IEnumerable<CardKeyword> CanonicalKeywords => new List<CardKeyword> 
    { 
        BrinovikKeyword.VirtualImage
    };

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        var prefs = new CardSelectorPrefs(SelectionScreenPrompt, 1);
        var pile = PileType.Draw.GetPile(Owner);
        // The grid shows the whole draw pile, and the prefs limit the choice to one card under the
        // card's own selection prompt.
        IEnumerable<CardModel> cardselected = await CardSelectCmd.FromSimpleGrid(choiceContext, pile.Cards, Owner, prefs);
        // An empty selection gives null, which skips the move to hand but still lets the card
        // remove itself.
        var card = cardselected.FirstOrDefault();

        if (card != null)
        {
            await CardPileCmd.Add(card, PileType.Hand, CardPilePosition.Top);
        }

        // The card removes itself from combat whether or not a card was taken, so each copy is
        // used only once per combat.
        await CardPileCmd.RemoveFromCombat(this);
    }
}
