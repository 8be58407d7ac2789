/*
 * Runs end-of-turn checks on the EVREVEL curse and status cards. Each test starts a run and enters
 * a Nibbit fight. It then stacks Mlyq, debuffs or a relic, puts the card in hand and ends the
 * turn. Afterwards it reads power amounts, mana, hp and combat card counts through the three small
 * readers at the top. HoldToTurnEnd is the shared path, and it also asserts that the held card
 * reached the exhaust pile, so every test using it checks that too. The last tests cover Mlcsyq2
 * leaving the run deck after a fight, and the choice offered by the rupture-type folders.
 */
using EVREVEL.Scripts;
using EVREVEL.Scripts.Cards;
using EVREVEL.Scripts.Powers;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Host;
using STS2RitsuLib.Combat.SecondaryResources;

namespace Tests.Evrevel;

/// <summary>The curses and statuses of the lust ladder, held at the end of a turn (the Nibbit then hits for 6).</summary>
public class CurseLadderTests
{
    /// <summary>
    /// Mana lives in a secondary resource keyed by ManaConstants.FullId, not in a field on the
    /// player.
    /// </summary>
    private static int Mana => SecondaryResourceCmd.Get(Host.Player, ManaConstants.FullId);

    private static int Amount<T>() where T : PowerModel => Host.Player.Creature.GetPowerAmount<T>();

    /// <summary>
    /// The null-forgiving operator assumes a fight is running; it counts every combat card of type
    /// T, whatever pile it is in.
    /// </summary>
    private static int InCombat<T>() => Host.Player.PlayerCombatState!.AllCards.Count(c => c is T);

    /// <summary>Holds the card to the end of the turn after putting lust on (the fight starts at Mlyq 1).</summary>
    private static void HoldToTurnEnd(string card, int lust = 0, string debuff1 = "", string debuff2 = "", string relic = "")
    {
        // Starting a new run before each fight lets one test call this several times in a row, as
        // the Mlcs02-to-04 test does.
        Host.StartRun("EvrevelCharacter");
        if (relic != "") Host.ObtainRelic(relic);
        Host.Fight("Nibbit");
        // Zero or negative lust applies nothing, so only the fight's own Mlyq remains.
        if (lust > 0) Host.ApplyPower("Mlyq", lust);
        // Empty strings mark unused debuff slots and are filtered out; each debuff that is present
        // goes on at 1.
        foreach (var debuff in new[] { debuff1, debuff2 }.Where(d => d != "")) Host.ApplyPower(debuff, 1);
        Host.Hand(card);
        Host.EndTurn();
        // Matches on the class name ignoring case, so the name passed in need not match the
        // class's casing.
        Assert.Contains(Host.Player.PlayerCombatState!.ExhaustPile.Cards, c => c.GetType().Name.Equals(card, StringComparison.OrdinalIgnoreCase));
    }

    [Fact]
    public void Mlcs02To04AddLustWithWeakOrHalfTheBlock()
    {
        HoldToTurnEnd("Mlcs02");
        // An hp of 64 is 70 less the Nibbit's 6, so Mlcs02 gave no block here.
        Assert.Equal((3, 64), (Amount<Mlyq>(), Host.Player.Creature.CurrentHp));
        HoldToTurnEnd("Mlcs03", 0, "WeakPower");
        Assert.Equal((3, 1), (Amount<Mlyq>(), Amount<WeakPower>()));
        Host.StartRun("EvrevelCharacter");
        Host.Fight("Nibbit");
        // Mlcs04 gets its own fight because Mlfy must be played first; 66 means only 4 of the
        // Nibbit's 6 got through.
        Host.Hand("Mlfy", "Mlcs04");
        Host.Play("Mlfy");
        Host.EndTurn();
        Assert.Equal((3, 66), (Amount<Mlyq>(), Host.Player.Creature.CurrentHp));
    }

    [Theory]
    [InlineData(0, 4, 0)]
    [InlineData(5, 9, 1)]
    public void Mlcs05DrainsManaAndPastSevenShufflesInMlcs05ys(int lust, int after, int mlcs05ys)
    {
        // With no extra lust, Mlyq goes from 1 to 4 and no Mlcs05ys appears. With 5 extra it
        // starts at 6 and ends at 9, past seven, and one Mlcs05ys is shuffled in. Mana ends at 4
        // in both cases.
        HoldToTurnEnd("Mlcs05", lust);
        Assert.Equal((after, 4, mlcs05ys), (Amount<Mlyq>(), Mana, InCombat<Mlcs05ys>()));
    }

    [Theory]
    [InlineData(0, 6, 0)]
    [InlineData(2, 8, 2)]
    public void Mlcs06AddsFiveLustAndPastSevenAnMlcsyq2(int lust, int after, int mlcsyq2)
    {
        // Five is added each time: 1 becomes 6 with no Mlcsyq2, and 1 + 2 becomes 8 with two of
        // them.
        HoldToTurnEnd("Mlcs06", lust);
        Assert.Equal((after, mlcsyq2), (Amount<Mlyq>(), InCombat<Mlcsyq2>()));
    }

    [Theory]
    [InlineData(false, 54, 1)]
    [InlineData(true, 64, 0)]
    public void Mlcs07HurtsDebuffsAddsMljyAndLowersTheCorruptionWhenExhausted(bool mlrhj, int hp, int debuff)
    {
        // Without Mlrhj, hp ends at 54 (70 less 6 less 10) and each debuff is at 1. With Mlrhj the
        // 10 damage and both debuffs are absent, so hp ends at 64.
        HoldToTurnEnd("Mlcs07", 0, "WeakPower", "FrailPower", mlrhj ? "Mlrhj" : "");
        Assert.Equal((hp, debuff, debuff, 9, 1, 1), (Host.Player.Creature.CurrentHp, Amount<WeakPower>(), Amount<FrailPower>(), Amount<Mlyq>(), InCombat<Mljy>(), Amount<Mlnl1>()));
    }

    [Theory]
    [InlineData("Mlcs05ys")]
    [InlineData("Mlcsyq2")]
    public void Mlcs05ysAndMlcsyq2RaiseTheCorruption(string card)
    {
        HoldToTurnEnd(card);
        // Each card raises Mlnl1 to 3 from the 2 the fight opens with.
        Assert.Equal(3, Amount<Mlnl1>());
    }

    [Fact]
    public void Mlcsyq2LeavesTheDeckAfterOneFight()
    {
        var player = Host.StartRun("EvrevelCharacter");
        // The curse is put in the run deck rather than a combat pile, so the checks look at
        // player.Deck.
        CardPileCmd.AddCurseToDeck<Mlcsyq2>(player).GetAwaiter().GetResult();
        Host.Fight("Nibbit");
        Assert.Contains(player.Deck.Cards, c => c is Mlcsyq2);
        // 30 damage to enemy 1 ends this one-Nibbit fight, and after that the curse must be gone
        // from the deck.
        Host.Damage(30, 1);
        Assert.DoesNotContain(player.Deck.Cards, c => c is Mlcsyq2);
    }

    [Theory]
    [InlineData(0, CardType.Attack)]
    [InlineData(1, CardType.Skill)]
    public void RuptureTypeFoldersSpareTheChosenType(int folder, CardType spared)
    {
        Host.StartRun("EvrevelCharacter");
        Host.Fight("Nibbit");
        // Both folder powers go on, then Choose queues the folder index before the damage that
        // raises the choice.
        Host.ApplyPower("Csjyzgpower", 1);
        Host.ApplyPower("Cscsfpower", 1);
        Host.Choose(folder);
        // Damage with no index hurts the player; that is what triggers the rupture.
        Host.Damage(1);
        // LastOptions records the three options offered, in this order.
        Assert.Equal("Mlgjp, Mljnp, Mlnlp", string.Join(", ", PlayerChoices.LastOptions));
        var exhausted = Host.Player.PlayerCombatState!.ExhaustPile.Cards;
        Assert.Equal(2, exhausted.Count);
        // Exactly two cards are exhausted, and neither has the spared type.
        Assert.DoesNotContain(exhausted, c => c.Type == spared);
    }
}
