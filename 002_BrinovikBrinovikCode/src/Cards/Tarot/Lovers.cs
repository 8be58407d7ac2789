/*
 * A zero-cost token skill that exhausts one random card from its owner's draw pile, then lets the
 * player move one card from the exhaust pile to the top of the hand, then removes itself from
 * combat. The exhaust runs before the choice, so the card just exhausted is among the cards
 * offered.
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
/// 恋人
/// [技能]
/// [虚影]
/// • 随机消耗你抽牌堆中的一张牌。选择你的消耗堆中的一张牌，并将其放入你的手牌。
/// </summary>
public class Lovers : TarotCard
{
    public Lovers() : base(0, CardType.Skill, CardRarity.Token, TargetType.Self)
    {
    }

    public override string PortraitPath => CardPortrait("Lovers.png");

    public override int MaxUpgradeLevel => 0;

    public override IEnumerable<CardKeyword> CanonicalKeywords => new List<CardKeyword> 
    { 
        BrinovikKeyword.VirtualImage
    };

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        var drawpile = PileType.Draw.GetPile(Owner);
        // The random pick uses the combat card-selection stream of the run's RNG. The result is
        // nullable and is checked below.
        CardModel? cardToExhaust = Owner.RunState.Rng.CombatCardSelection.NextItem(drawpile.Cards);
        
        if (cardToExhaust != null)
        {
            // Passing causedByEthereal false marks this as a normal exhaust, and skipVisuals false
            // keeps its visuals.
            await CardCmd.Exhaust(choiceContext, cardToExhaust, causedByEthereal: false, skipVisuals: false);
        }

        var prefs = new CardSelectorPrefs(SelectionScreenPrompt, 1);
        var exhaustpile = PileType.Exhaust.GetPile(Owner);
        // The selector allows one card. FirstOrDefault returns null when the selection comes back
        // empty, and then nothing is moved to the hand.
        var cardselected = (await CardSelectCmd.FromSimpleGrid(choiceContext, exhaustpile.Cards, Owner, prefs)).FirstOrDefault();
        
        if (cardselected != null)
        {
            await CardPileCmd.Add(cardselected, PileType.Hand, CardPilePosition.Top);
        }

        await CardPileCmd.RemoveFromCombat(this);
    }
}
