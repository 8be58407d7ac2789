/*
 * Token tarot card with `VirtualImage`, no upgrades and zero cost. Playing it snapshots the
 * exhaust pile, the hand without itself, and the discard pile. Curses among them are exhausted,
 * including those already in the exhaust pile, and every other card is moved into the draw pile.
 * It then draws `Cards` (5) cards and removes itself from combat.
 */
using Godot;
using Brinovik.BrinovikCode.Extensions;
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.DevConsole;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Hooks;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Logging;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.PowersByCard;
using MegaCrit.Sts2.Core.MonsterMoves.Intents;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.ValueProps;
using Brinovik.BrinovikCode.Extensions;

namespace Brinovik.BrinovikCode.Cards.Tarot;

public class World : TarotCard
{
    public World() : base(0, CardType.Skill,
        CardRarity.Token, TargetType.Self)
    {
    } 
        
    public override string PortraitPath => CardPortrait("World.png");

    public override int MaxUpgradeLevel => 0;

    public override IEnumerable<CardKeyword> CanonicalKeywords =>
        new List<CardKeyword> {BrinovikKeyword.VirtualImage};
        
    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new CardsVar(5)
    ];
        
    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {

        List<CardModel> exhaustPileCards = PileType.Exhaust.GetPile(Owner).Cards.ToList();
        // Leaving itself out of the hand list keeps World from being shuffled into the draw pile
        // before it removes itself.
        List<CardModel> handPileCards = PileType.Hand.GetPile(Owner).Cards.Where(c => c != this).ToList();
        List<CardModel> discardPileCards = PileType.Discard.GetPile(Owner).Cards.ToList();
        // The concatenation order (exhaust, hand, discard) is the order non-curse cards are added
        // to the draw pile.
        List<CardModel> allCards = exhaustPileCards.Concat(handPileCards).Concat(discardPileCards).ToList();

        foreach (CardModel card in allCards)
        {
            if (card.Type == CardType.Curse)
            {
                await CardCmd.Exhaust(choiceContext, card);
            }
            else
            {
                await CardPileCmd.Add(card, PileType.Draw);
            }
        }

        // The draw happens after all moves, so it pulls from the enlarged draw pile; it is not
        // limited to the cards just moved there.
        await CardPileCmd.Draw(choiceContext, base.DynamicVars.Cards.BaseValue, Owner);
        await CardPileCmd.RemoveFromCombat(this);
        
    }
}
