// Stand-in for the host game: the one hook dispatcher. Calls each hook on every listening model in a fixed order.
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.ValueProps;

namespace MegaCrit.Sts2.Core.Hooks;

public static class Hook
{
    /// <summary>
    /// The listeners, in order: the powers of every creature (players first), each player's relics and
    /// potions, the cards in each player's combat piles, then the enemies' monster models. Out of combat:
    /// the players' powers, relics and potions. A snapshot, so hooks may change the lists.
    /// </summary>
    public static IReadOnlyList<AbstractModel> Listeners(ICombatState? combat, IEnumerable<Player>? players = null)
    {
        var list = new List<AbstractModel>();
        var combatState = combat as CombatState;
        var allPlayers = (combatState?.Players ?? players ?? []).ToList();
        foreach (var creature in combatState?.Creatures ?? allPlayers.Select(p => p.Creature)) list.AddRange(creature.Powers);
        foreach (var player in allPlayers)
        {
            list.AddRange(player.Relics);
            list.AddRange(player.Potions);
        }
        if (combatState != null)
        {
            foreach (var player in allPlayers)
            {
                if (player.PlayerCombatState != null) list.AddRange(player.PlayerCombatState.AllCards);
            }
            list.AddRange(combatState.EnemyList.Select(e => e.Monster).OfType<MonsterModel>());
        }
        return list;
    }

    /// <summary>The listeners of a player's run: in combat as above, otherwise its relics and potions.</summary>
    public static IReadOnlyList<AbstractModel> ListenersFor(Player player) =>
        player.Creature.CombatState is { } combat ? Listeners(combat) : Listeners(null, [player]);

    /// <summary>The listeners around a creature: its fight's, else (a player out of a fight) its run's, else none.</summary>
    public static IReadOnlyList<AbstractModel> ListenersOf(Creature creature) =>
        creature.CombatState is { } combat ? Listeners(combat) : creature.Player is { } player ? ListenersFor(player) : [];

    public static async Task Each(IReadOnlyList<AbstractModel> listeners, Func<AbstractModel, Task> hook)
    {
        foreach (var listener in listeners) await hook(listener);
    }

    public static Task Each(ICombatState? combat, Func<AbstractModel, Task> hook) => Each(Listeners(combat), hook);

    /// <summary>Base damage → every listener's additive change → every listener's factor.</summary>
    public static decimal ModifyDamage(ICombatState combat, Creature? target, decimal amount, ValueProp props,
        Creature? dealer, CardModel? cardSource, CardPlay? cardPlay)
    {
        var listeners = Listeners(combat);
        foreach (var l in listeners) amount += l.ModifyDamageAdditive(target, amount, props, dealer, cardSource, cardPlay);
        foreach (var l in listeners) amount *= l.ModifyDamageMultiplicative(target, amount, props, dealer, cardSource, cardPlay);
        return amount;
    }

    public static decimal ModifyEnergyCost(ICombatState combat, CardModel card, decimal cost)
    {
        foreach (var l in Listeners(combat))
        {
            if (l.TryModifyEnergyCostInCombat(card, cost, out var modified)) cost = modified;
        }
        return cost;
    }

    public static decimal ModifyMaxEnergy(Player player, decimal amount)
    {
        foreach (var l in ListenersFor(player)) amount = l.ModifyMaxEnergy(player, amount);
        return amount;
    }

    public static decimal ModifyHpLost(Creature target, decimal amount, ValueProp props, Creature? dealer, CardModel? cardSource)
    {
        foreach (var l in ListenersOf(target)) amount = l.ModifyHpLostAfterOsty(target, amount, props, dealer, cardSource);
        return amount;
    }

    public static bool ShouldPlay(ICombatState combat, CardModel card, AutoPlayType type) =>
        Listeners(combat).All(l => l.ShouldPlay(card, type));
}
