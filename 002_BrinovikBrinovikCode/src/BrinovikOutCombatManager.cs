using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Factories;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Random;
using MegaCrit.Sts2.Core.Rewards;
using MegaCrit.Sts2.Core.Rooms;
using MegaCrit.Sts2.Core.Runs;
using MegaCrit.Sts2.Core.Entities.Cards;

namespace Brinovik.BrinovikCode;

// <summary>
// Manages out-of-combat (between floors) resource tracking for the Brinovik character.
//
// ▎管理纽笃纳角色的战外资源（楼层之间）追踪。
//
// Damage tracking:
//   Every 10 HP lost outside combat → delete a random card from the player's deck.
//
// Heal tracking:
//   Every 15 HP healed outside combat → queue 1 additional card reward.
//   When pending rewards are settled, one card reward is offered per queued unit.
//
// All fields are static for single-player / sequential-player Multiplayer coverage.
// <summary>
public static class BrinovikOutCombatManager
{
    // ── Thresholds ───────────────────────────────────────────────────────────

    public static readonly decimal DamageThreshold = 10;
    public static readonly decimal HealThreshold = 15;

    // ── Tracking state ───────────────────────────────────────────────────────

    private static decimal _damageCounter = 0;
    private static decimal _healCounter = 0;
    private static int _pendingRewards = 0;

    /// <summary>Player reference for utility access.</summary>
    public static Player? CurrentPlayer { get; set; }

    // ── Public API ───────────────────────────────────────────────────────────

    /// <summary>
    /// Called when HP drops outside combat.
    /// Accumulates damage; deletes 1 random card for every 10 HP lost.
    /// </summary>
    public static async Task TrackOutCombatDamage(Player owner, decimal amount)
    {
        // Null owners and zero or negative amounts are dropped so the counter only ever grows from
        // real damage.
        if (owner == null || amount <= 0) return;
        _damageCounter += amount;
        // Excess carries over: with DamageThreshold at 10, 7 then 8 HP lost deletes one card and
        // leaves 5.
        while (_damageCounter >= DamageThreshold)
        {
            _damageCounter -= DamageThreshold;
            // Each deletion is awaited before the next, so large hits remove cards one at a time
            // from the shrinking deck.
            await DeleteRandomCard(owner);
        }
    }

    /// <summary>When true, the next tracked heal is ignored and the flag is reset.</summary>
    public static bool SuppressHealTracking { get; set; } = false;

    /// <summary>Set to true when a regen potion is used.</summary>
    public static bool WasRegenPotionUsed { get; set; } = false;

    /// <summary>
    /// Called when a player heals outside combat.
    /// Accumulates healing; queues 1 additional card reward for every 15 HP healed.
    /// </summary>
    public static async Task TrackOutCombatHeal(Player owner, decimal amount)
    {
        if (owner == null || amount <= 0) return;

        // The flag is consumed even though nothing is added, so exactly one heal is skipped per
        // set.
        if (SuppressHealTracking)
        {
            SuppressHealTracking = false;
            return;
        }

        _healCounter += amount;
        // Like damage, this uses HealThreshold (15) and keeps the remainder: healing 40 queues 2
        // rewards and leaves 10.
        while (_healCounter >= HealThreshold)
        {
            _healCounter -= HealThreshold;
            _pendingRewards++;
        }
    }

    /// <summary>
    /// Offers one card reward screen: 3 random cards from the owner's character pool.
    /// </summary>
    public static async Task OfferCardReward(Player owner, CardRarityOddsType rarity = CardRarityOddsType.RegularEncounter)
    {
        if (owner == null) return;

        var options = new CardCreationOptions(
            new[] { owner.Character.CardPool },
            CardCreationSource.Other,
            rarity);

        // The 3 is the number of cards shown on the reward screen.
        var reward = new CardReward(options, 3, owner);

        await RewardsCmd.OfferCustom(owner, new List<Reward> { reward });
    }

    /// <summary>
    /// Settles all pending card rewards from accumulated HP healing.
    /// If N rewards are pending, offers N card rewards of 3 cards each.
    /// </summary>
    public static async Task SettlePendingRewards(Player owner)
    {
        // The counter is cleared before the null and count checks, so a null owner still discards
        // the queued rewards.
        int count = _pendingRewards;
        _pendingRewards = 0;

        if (count <= 0 || owner == null) return;

        var rewards = new List<Reward>();
        // All queued rewards go into one list and are offered together in a single call, not on
        // separate screens.
        for (int i = 0; i < count; i++)
        {
            rewards.Add(new CardReward(
                CardCreationOptions.ForRoom(owner, RoomType.Monster),
                3,
                owner));
        }

        await RewardsCmd.OfferCustom(owner, rewards);
    }

    // ── Private helpers ──────────────────────────────────────────────────────

    private static async Task DeleteRandomCard(Player owner)
    {
        var deck = owner.Deck?.Cards;
        if (deck == null || deck.Count == 0) return;

        // Use combat card selection RNG for reproducibility
        var rng = owner.RunState?.Rng?.CombatCardSelection;
        // Without the run's RNG no card is removed, and the damage already subtracted from the
        // counter is not restored.
        if (rng == null) return;

        var cardToRemove = rng.NextItem(deck);
        if (cardToRemove != null)
        {
            await CardPileCmd.RemoveFromDeck(cardToRemove, true);
        }
    }
}
