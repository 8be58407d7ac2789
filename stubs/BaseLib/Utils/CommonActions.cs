// Replacement for the BaseLib mod framework: the everyday card actions.
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Models;

namespace BaseLib.Utils;

public static class CommonActions
{
    /// <summary>The card's owner gains the card's Block var (its value and props), for this play.</summary>
    public static Task CardBlock(CardModel card, CardPlay cardPlay) =>
        CreatureCmd.GainBlock(card.Owner!.Creature, card.DynamicVars.Block, cardPlay);
}
