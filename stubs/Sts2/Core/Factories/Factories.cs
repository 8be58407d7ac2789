// Stand-in for the host game: making random cards, relics and potions for a player.
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Entities.Relics;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Random;
using MegaCrit.Sts2.Core.Runs;

namespace MegaCrit.Sts2.Core.Factories;

public static class CardFactory
{
    private static CardModel Owned(CardModel card, Player player)
    {
        var created = ((CardModel)card.CanonicalInstance).ToMutable();
        created.Owner = player;
        return created;
    }

    /// <summary>count different cards among the options (fewer when there are fewer options), new and owned by the player.</summary>
    public static IEnumerable<CardModel> GetDistinctForCombat(Player player, IEnumerable<CardModel> options, int count, Rng rng) =>
        rng.Shuffle(options.Select(o => o.CanonicalInstance).Distinct()).Take(count).Select(c => Owned((CardModel)c, player)).ToList();

    /// <summary>count cards picked at random among the options (repeats allowed), new and owned by the player.</summary>
    public static IEnumerable<CardModel> GetForCombat(Player player, IEnumerable<CardModel> options, int count, Rng rng)
    {
        var list = options.ToList();
        return list.Count == 0 ? [] : Enumerable.Range(0, count).Select(_ => Owned(rng.NextItem(list), player)).ToList();
    }

    /// <summary>Different reward cards from the options' pools: unlocked, rarities Common to Rare, passing the filter.</summary>
    public static IEnumerable<CardCreationResult> CreateForReward(Player player, int count, CardCreationOptions options)
    {
        var candidates = options.Pools
            .SelectMany(p => p.GetUnlockedCards(player.UnlockState, player.RunState.CardMultiplayerConstraint))
            .Where(c => c.Rarity is CardRarity.Common or CardRarity.Uncommon or CardRarity.Rare)
            .Where(c => options.Filter?.Invoke(c) ?? true)
            .Distinct();
        return player.RunState.Rng.Rewards.Shuffle(candidates).Take(count).Select(c => new CardCreationResult(Owned(c, player))).ToList();
    }
}

public static class RelicFactory
{
    /// <summary>The next relic of the character's pool that could drop (common, uncommon or rare) and the player does not own, or null.</summary>
    public static RelicModel? PullNextRelicFromFront(Player player) =>
        player.Character.RelicPool.AllRelics.FirstOrDefault(r => r.Rarity is RelicRarity.Common or RelicRarity.Uncommon or RelicRarity.Rare &&
            player.UnlockState.IsUnlocked(r) && player.Relics.All(owned => owned.GetType() != r.GetType()));
}

public static class PotionFactory
{
    /// <summary>A new random potion from the character's pool that can appear in combat.</summary>
    public static PotionModel? CreateRandomPotionInCombat(Player player, Rng rng)
    {
        var options = player.Character.PotionPool.AllPotions.Where(p => p.CanBeGeneratedInCombat).ToList();
        return options.Count == 0 ? null : rng.NextItem(options).ToMutable();
    }
}
