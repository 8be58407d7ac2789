using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Host;

namespace Tests;

/// <summary>Short-hands for the Brinovik card tests: a fresh run and fight, cards put into piles, counts.</summary>
internal static class CardsB
{
    public static PlayerCombatState S => BrinovikFight.Piles;

    /// <summary>A fresh Brinovik run in a fight (Nibbit unless named): 30-HP enemies, 5 cards in hand and 5 in draw.</summary>
    public static IReadOnlyList<Creature> Fight(params string[] monsters)
    {
        BrinovikFight.Start(monsters);
        return Host.Combat.Enemies.ToList();
    }

    /// <summary>New cards of the named types put on top of (or, for Hand, at the end of) the pile.</summary>
    public static List<CardModel> Put(PileType pile, params string[] names) =>
        names.Select(name => BrinovikFight.Put(name, pile)).ToList();

    public static int Count<T>(this CardPile pile) => BrinovikFight.Count<T>(pile);

    public static int Power(this Creature creature, string name) =>
        creature.Powers.FirstOrDefault(p => p.GetType().Name == name)?.Amount ?? 0;

    /// <summary>The enemy's attacks deal nothing (Strength -6), so Lust_God exhausts no card at the end of the turn.</summary>
    public static void Calm(int enemy = 1) => Host.ApplyPower("StrengthPower", -6, enemy);

    public static void Energy(int gain) => PlayerCmd.GainEnergy(gain, Host.Player).GetAwaiter().GetResult();

    /// <summary>Whether the card is in none of the fight's piles (taken out of the fight).</summary>
    public static bool Gone(CardModel card) => S.AllCards.All(c => c != card);
}
