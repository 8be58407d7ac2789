// Stand-in for the host game: card selections, answered by the chooser (PlayerChoices).
using MegaCrit.Sts2.Core.CardSelection;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Runs;

namespace MegaCrit.Sts2.Core.Commands;

public static class CardSelectCmd
{
    private static Task<IEnumerable<CardModel>> Select(IReadOnlyList<CardModel> options, CardSelectorPrefs prefs) =>
        Task.FromResult<IEnumerable<CardModel>>(PlayerChoices.Choose(options, prefs.MinCount, prefs.MaxCount));

    public static Task<IEnumerable<CardModel>> FromSimpleGrid(PlayerChoiceContext choiceContext, List<CardModel> cards,
        Player player, CardSelectorPrefs prefs) => Select(cards, prefs);

    public static Task<IEnumerable<CardModel>> FromHand(PlayerChoiceContext choiceContext, Player player,
        CardSelectorPrefs prefs, Func<CardModel, bool>? filter, AbstractModel? source) =>
        Select(PileType.Hand.GetPile(player).Cards.Where(c => filter?.Invoke(c) ?? true).ToList(), prefs);

    public static Task<IEnumerable<CardModel>> FromHandForDiscard(PlayerChoiceContext choiceContext, Player player,
        CardSelectorPrefs prefs, Func<CardModel, bool>? filter, AbstractModel? source) =>
        FromHand(choiceContext, player, prefs, filter, source);

    /// <summary>Picks among offered reward cards; the picked cards are returned (not yet added anywhere).</summary>
    public static Task<IEnumerable<CardModel>> FromSimpleGridForRewards(PlayerChoiceContext choiceContext,
        List<CardCreationResult> cards, Player player, CardSelectorPrefs prefs) =>
        Select(cards.Select(c => c.Card).ToList(), prefs);

    public static Task<IEnumerable<CardModel>> FromDeckForUpgrade(Player player, CardSelectorPrefs prefs) =>
        Select(player.Deck.Cards.Where(c => c.CanUpgrade).ToList(), prefs);

    /// <summary>Picks one of the cards; with canSkip the chooser may pick none (answer -1).</summary>
    public static Task<IEnumerable<CardModel>> FromChooseACardScreen(PlayerChoiceContext choiceContext, List<CardModel> cards,
        Player player, bool canSkip) => Select(cards, new CardSelectorPrefs(new("card_selection", "CHOOSE"), canSkip ? 0 : 1, 1));
}
