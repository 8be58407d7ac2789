using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Host;

namespace Tests;

/// <summary>Short ways into a Brinovik fight for the card and power tests (the run starts fresh each time).</summary>
internal static class BrinovikFight
{
    /// <summary>A fresh Brinovik run in a fight with the monsters (one Nibbit, 30 HP, by default); the first enemy.</summary>
    public static Creature Start(params string[] monsters) => Start(1, monsters);

    public static Creature Start(int seed, params string[] monsters)
    {
        Host.StartRun("BrinovikCharacter", seed);
        return Host.Fight(monsters.Length > 0 ? monsters : ["Nibbit"]).Enemies[0];
    }

    public static PlayerCombatState Piles => Host.Player.PlayerCombatState!;

    public static int Energy => Piles.Energy;

    /// <summary>A new card of the named type in hand, upgraded once.</summary>
    public static CardModel Upgraded(string name)
    {
        var card = Host.Hand(name)[0];
        CardCmd.Upgrade(card);
        return card;
    }

    /// <summary>A new card of the named type put into one of the player's piles.</summary>
    public static CardModel Put(string name, PileType pile, CardPilePosition position = CardPilePosition.Top)
    {
        var card = Host.Combat.CreateCard(Host.Model<CardModel>(name), Host.Player);
        Await(CardPileCmd.AddGeneratedCardToCombat(card, pile, Host.Player, position));
        return card;
    }

    /// <summary>Whether the card has left the fight (it is in none of the combat piles).</summary>
    public static bool Gone(CardModel card) => card.Pile == null && !Piles.AllCards.Contains(card);

    public static int Count<T>(CardPile pile) => pile.Cards.Count(c => c is T);

    /// <summary>Takes the enemies' attacks out (Strength -6 against the Nibbits' 6), so Lust_God exhausts nothing for them.</summary>
    public static void Harmless()
    {
        for (var i = 1; i <= Host.Combat.Enemies.Count; i++) Host.ApplyPower("StrengthPower", -6, i);
    }

    public static void Await(Task task) => task.GetAwaiter().GetResult();
}
