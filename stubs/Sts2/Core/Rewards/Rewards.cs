// Stand-in for the host game: rewards (card, gold, and ones mods define) and the command that offers them.
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Factories;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Runs;

namespace MegaCrit.Sts2.Core.Rewards
{
    /// <summary>The kind of a reward; frameworks give their own kinds values from 1000 up.</summary>
    public enum RewardType { None, Gold, Card, Relic, Potion }

    public abstract class Reward(Player player)
    {
        public Player Player { get; } = player;

        public virtual RewardType RewardType => RewardType.None;

        protected virtual string? RewardIconPath => null;
        protected virtual string DescriptionLocTable => "gameplay_ui";
        protected virtual string DescriptionLocKey => GetType().Name;

        public string? IconPath => RewardIconPath;

        public LocString Description => new(DescriptionLocTable, DescriptionLocKey);

        public virtual void MarkContentAsSeen() { }

        /// <summary>Runs the reward; true when it was taken.</summary>
        protected virtual Task<bool> OnSelect() => Task.FromResult(true);

        public async Task<bool> Select()
        {
            MarkContentAsSeen();
            return await OnSelect();
        }

        public override string ToString() => GetType().Name;
    }

    public class GoldReward(int amount, Player player) : Reward(player)
    {
        public int Amount { get; } = amount;

        public override RewardType RewardType => RewardType.Gold;

        protected override async Task<bool> OnSelect()
        {
            await Commands.PlayerCmd.GainGold(Amount, Player);
            return true;
        }

        public override string ToString() => $"GoldReward({Amount})";
    }

    /// <summary>A choice of cards made when the reward is created; taking it adds the chosen card to the deck.</summary>
    public class CardReward : Reward
    {
        public CardReward(CardCreationOptions options, int count, Player player) : base(player)
        {
            Options = options;
            Cards = CardFactory.CreateForReward(player, count, options).ToList();
            foreach (var listener in Hooks.Hook.ListenersFor(player))
                listener.TryModifyCardRewardOptionsLate(player, Cards, options);
        }

        public CardCreationOptions Options { get; }

        public List<CardCreationResult> Cards { get; }

        public override RewardType RewardType => RewardType.Card;

        protected override async Task<bool> OnSelect()
        {
            var picked = PlayerChoices.Choose(Cards.Select(c => c.Card).ToList(), 0, 1);
            foreach (var card in picked) await Commands.CardPileCmd.Add(card, PileType.Deck);
            return true;
        }

        public override string ToString() => $"CardReward({string.Join(", ", Cards.Select(c => c.Card))})";
    }
}

namespace MegaCrit.Sts2.Core.Commands
{
    using MegaCrit.Sts2.Core.Rewards;

    public static class RewardsCmd
    {
        /// <summary>Shows the rewards to the player: they wait on the run's reward screen until taken.</summary>
        public static Task OfferCustom(Player player, List<Reward> rewards)
        {
            player.RunState.PendingRewards.AddRange(rewards);
            return Task.CompletedTask;
        }
    }
}
