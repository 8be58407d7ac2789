// Stand-in for the host game: rest-site options (the built-in rest and smith, and ones relics add).
using MegaCrit.Sts2.Core.CardSelection;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Hooks;

namespace MegaCrit.Sts2.Core.Entities.RestSite;

public abstract class RestSiteOption(Player owner)
{
    public Player Owner { get; } = owner;

    public abstract string OptionId { get; }

    public virtual bool IsEnabled => true;

    /// <summary>Runs the option; true when it was used.</summary>
    public abstract Task<bool> OnSelect();

    public virtual Task DoLocalPostSelectVfx(CancellationToken ct = default) => Task.CompletedTask;

    public virtual Task DoRemotePostSelectVfx() => Task.CompletedTask;

    public override string ToString() => OptionId;
}

/// <summary>Rest: heal 30% of max HP (as the listeners modify it); the heal's rewards are gathered before the heal, offered after it.</summary>
public class HealRestSiteOption(Player owner) : RestSiteOption(owner)
{
    public override string OptionId => "HEAL";

    public override async Task<bool> OnSelect()
    {
        var creature = Owner.Creature;
        decimal amount = Math.Floor(creature.MaxHp * 0.3m);
        foreach (var listener in Hook.ListenersFor(Owner)) amount = listener.ModifyRestSiteHealAmount(creature, amount);
        var rewards = new List<global::MegaCrit.Sts2.Core.Rewards.Reward>();
        foreach (var listener in Hook.ListenersFor(Owner)) listener.TryModifyRestSiteHealRewards(Owner, rewards, false);
        await CreatureCmd.Heal(creature, amount);
        var isFullHeal = creature.CurrentHp >= creature.MaxHp;
        await Hook.Each(Hook.ListenersFor(Owner), l => l.AfterRestSiteHeal(Owner, isFullHeal));
        Owner.RunState.PendingRewards.AddRange(rewards);
        return true;
    }
}

/// <summary>Smith: upgrade one deck card (chosen by the chooser).</summary>
public class SmithRestSiteOption(Player owner) : RestSiteOption(owner)
{
    public override string OptionId => "SMITH";

    public override bool IsEnabled => Owner.Deck.Cards.Any(c => c.CanUpgrade);

    public override async Task<bool> OnSelect()
    {
        var picked = await CardSelectCmd.FromDeckForUpgrade(Owner, new CardSelectorPrefs(CardSelectorPrefs.UpgradeSelectionPrompt, 1));
        foreach (var card in picked) CardCmd.Upgrade(card);
        return true;
    }
}
