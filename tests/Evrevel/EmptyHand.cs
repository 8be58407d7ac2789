/*
 * Builds a bare EVREVEL fight for card tests and offers short readers and writers for mana, block,
 * powers and piles. Fight must run first: it clears queued choices, starts the run and fight,
 * strips every player power and empties the hand. It also drops any draw-pile card without a deck
 * version, then sets mana. Every other member works on Host.Player or Host.Combat from that fight.
 */
using EVREVEL.Scripts;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Host;
using STS2RitsuLib.Combat.SecondaryResources;

namespace Tests.Evrevel;

/// <summary>Set-up for the card tests: an EVREVEL fight with an empty hand, a draw pile of deck cards only, no player powers and a set mana.</summary>
internal static class EmptyHand
{
    public static Player Fight(int mana, params string[] monsters)
    {
        // Clears answers queued by an earlier test, so a stale choice is not consumed here.
        PlayerChoices.Clear();
        Host.StartRun("EvrevelCharacter");
        // With no monsters given, the fight is a single Nibbit.
        Host.Fight(monsters.Length > 0 ? monsters : ["Nibbit"]);
        var player = Host.Player;
        // Each collection is copied with ToList first, because removing cards while enumerating
        // the live collection would change it mid-loop.
        foreach (var power in player.Creature.Powers.ToList()) PowerCmd.Remove(power).Wait();
        foreach (var card in player.PlayerCombatState!.Hand.Cards.ToList()) CardPileCmd.RemoveFromCombat(card).Wait();
        // Cards with a DeckVersion came from the run deck and stay; the others exist only in this
        // combat and are removed.
        foreach (var card in player.PlayerCombatState.DrawPile.Cards.Where(c => c.DeckVersion == null).ToList())
            CardPileCmd.RemoveFromCombat(card).Wait();
        SetMana(mana);
        return player;
    }

    public static int Mana => SecondaryResourceCmd.Get(Host.Player, ManaConstants.FullId);

    public static void SetMana(int mana) => SecondaryResourceCmd.Set(Host.Player, ManaConstants.FullId, mana).Wait();

    public static Creature Me => Host.Player.Creature;

    /// <summary>
    /// Index 1 is the first enemy, and the result is assumed non-null.
    /// </summary>
    public static Creature Enemy(int index = 1) => Host.Target(index)!;

    public static int Amount<T>(this Creature creature) where T : PowerModel => creature.GetPowerAmount<T>();

    /// <summary>New cards of the named types put into one of the player's combat piles.</summary>
    public static List<CardModel> Put(PileType pile, params string[] names) =>
        names.Select(name =>
        {
            // Each name is looked up as a canonical model and turned into a new combat card owned
            // by the host player, then added to the pile.
            var card = Host.Combat.CreateCard(Host.Model<CardModel>(name), Host.Player);
            CardPileCmd.AddGeneratedCardToCombat(card, pile, Host.Player).Wait();
            return card;
        }).ToList();

    public static void Block(Creature creature, int amount) => CreatureCmd.GainBlock(creature, amount, default, null).Wait();

    /// <summary>
    /// Space-joined card strings let a test compare a pile's contents and order with one string,
    /// such as "Mllz Mldcjb".
    /// </summary>
    public static string Pile(PileType pile) => string.Join(" ", Host.Player.GetPile(pile).Cards);
}
