// Stand-in for the host game: how reward and merchant cards are made (pools, source, rarity odds, filter).
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Rooms;

namespace MegaCrit.Sts2.Core.Runs;

public class CardCreationOptions(IEnumerable<CardPoolModel> pools, CardCreationSource source, CardRarityOddsType rarityOdds,
    Func<CardModel, bool>? filter = null)
{
    public IReadOnlyList<CardPoolModel> Pools { get; } = [.. pools];
    public CardCreationSource Source { get; } = source;
    public CardRarityOddsType RarityOdds { get; } = rarityOdds;
    public Func<CardModel, bool>? Filter { get; } = filter;

    /// <summary>Cards of the player's character pool, with the odds of the room type.</summary>
    public static CardCreationOptions ForRoom(Player player, RoomType roomType) =>
        new([player.Character.CardPool], CardCreationSource.Reward, roomType switch
        {
            RoomType.Elite => CardRarityOddsType.Elite,
            RoomType.Boss => CardRarityOddsType.BossEncounter,
            _ => CardRarityOddsType.RegularEncounter,
        });

    public static CardCreationOptions ForNonCombatWithUniformOdds(IEnumerable<CardPoolModel> pools, Func<CardModel, bool>? filter = null) =>
        new(pools, CardCreationSource.Other, CardRarityOddsType.Uniform, filter);
}

public class CardCreationResult(CardModel card)
{
    public CardModel Card { get; } = card;

    public override string ToString() => Card.ToString();
}
