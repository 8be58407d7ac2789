/*
 * Tests the Ml cards in a full EVREVEL fight that keeps the opening hand, curse, powers and mana.
 * The file-local helper F starts the run and fight and returns the enemies. It also reads energy,
 * gets and sets mana, lists piles, spots MLCF curses and removes them from hand, and raises an
 * enemy's max hp. Tests add cards with Host.Hand, play them and compare hp, powers, mana, energy
 * and pile contents. A few use a second player, a seed or the unlock state.
 */
using EVREVEL.Scripts;
using EVREVEL.Scripts.Cards;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Powers;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.Runs;
using MegaCrit.Sts2.Core.Unlocks;
using MegaCrit.Sts2.Host;
using STS2RitsuLib.Combat.SecondaryResources;

namespace Tests.Evrevel;

/// <summary>A fresh EVREVEL run in a fight; the fight opens with Mlnl1 2 (an Mlcs01 curse in hand), Mlyq 1 and 3 mana.</summary>
file static class F
{
    /// <summary>
    /// Blocks on a command task, for calls made from synchronous tests.
    /// </summary>
    public static void Wait(Task task) => task.GetAwaiter().GetResult();

    public static List<Creature> Start(params string[] monsters)
    {
        Host.StartRun("EvrevelCharacter");
        // The default fight is one Nibbit; the enemies are copied to a list, so tests can index
        // them.
        return Host.Fight(monsters.Length > 0 ? monsters : ["Nibbit"]).Enemies.ToList();
    }

    public static Creature Me => Host.Player.Creature;

    public static int Energy => Host.Player.PlayerCombatState!.Energy;

    public static int Mana
    {
        get => SecondaryResourceCmd.Get(Host.Player, ManaConstants.FullId);
        // The setter waits for the resource write, so a read right after sees the new value.
        set => Wait(SecondaryResourceCmd.Set(Host.Player, ManaConstants.FullId, value));
    }

    public static IReadOnlyList<CardModel> Pile(PileType type) => type.GetPile(Host.Player).Cards;

    /// <summary>
    /// Checks the canonical keywords, so a card counts as a curse by its base data.
    /// </summary>
    public static bool IsCurse(CardModel card) => card.CanonicalKeywords.Contains(MyKeywords.Mlcf);

    /// <summary>Takes the MLCF curses out of the hand (they block the MLJX cards).</summary>
    public static void DropCurses()
    {
        foreach (var card in Pile(PileType.Hand).Where(IsCurse).ToList()) Wait(CardPileCmd.RemoveFromCombat(card));
    }

    /// <summary>
    /// Adds the difference to reach maxHp, for example 170 on a 30-hp Nibbit for 200. The Mlcj test
    /// then reads current hp as 200 too.
    /// </summary>
    public static void Bulk(Creature enemy, int maxHp) => Wait(CreatureCmd.GainMaxHp(enemy, maxHp - enemy.MaxHp));
}

public class MlCardsTests
{
    [Fact]
    public void MlbmAndMlcdxnGainManaAndLust()
    {
        F.Start();
        var mllz = Host.Hand("Mlbm", "Mllz", "Mlcdxn")[1];
        Host.Play("Mlbm");
        // After Mlbm: energy is 1, mana goes from 3 to 9, Mlyq from 1 to 3, and Mllz now costs 0.
        Assert.Equal((1, 9, 3, 0), (F.Energy, F.Mana, F.Me.GetPowerAmount<Mlyq>(), mllz.GetEnergyCostWithModifiers()));
        F.Wait(PlayerCmd.GainEnergy(1, Host.Player));
        Host.Play("Mlcdxn");
        // Mlcdxn leaves hp 63, Mlcdxnnl 1, Mlyq 5 and mana 11.
        Assert.Equal((63, 1, 5, 11), (F.Me.CurrentHp, F.Me.GetPowerAmount<Mlcdxnnl>(), F.Me.GetPowerAmount<Mlyq>(), F.Mana));
    }

    [Theory]
    [InlineData(20, 0, 99, 0)]
    [InlineData(5, 7, 49, 3)]
    public void MlcjScalesWithManaAndHurtsWhenShort(int mana, int hpLost, int damage, int debuffs)
    {
        var enemy = F.Start()[0];
        F.Bulk(enemy, 200);
        // Applied with a throwing choice context, so any prompt during the apply fails the test.
        F.Wait(PowerCmd.Apply<Mlcdxnnl>(new ThrowingPlayerChoiceContext(), F.Me, 1, F.Me, null));
        F.Mana = mana;
        Host.Hand("Mlcj");
        Host.Play("Mlcj");
        // With 20 mana, 15 is paid and 99 dealt with no hp lost. With 5 mana it is short: mana
        // ends at 0, 49 is dealt, 7 hp is lost, and each debuff goes to 3.
        Assert.Equal((70 - hpLost, 200 - damage, Math.Max(0, mana - 15)), (F.Me.CurrentHp, enemy.CurrentHp, F.Mana));
        Assert.Equal((debuffs, debuffs, debuffs), (F.Me.GetPowerAmount<VulnerablePower>(), F.Me.GetPowerAmount<FrailPower>(), F.Me.GetPowerAmount<WeakPower>()));
        // In neither case does an MLCF curse end in the draw pile.
        Assert.DoesNotContain(F.Pile(PileType.Draw), F.IsCurse);
    }

    [Fact]
    public void MlcybyMlczhlAndMljyBuffDrawAndHeal()
    {
        F.Start();
        F.Mana = 6;
        Host.Hand("Mlcyby", "Mlczhl", "Mljy");
        Host.Play("Mlcyby");
        var hand = F.Pile(PileType.Hand).Count;
        Host.Play("Mlczhl");
        // The hand is counted while Mlczhl is still in it, so a net gain of one after it leaves
        // means two cards drawn. Mlczhl also spends all 6 mana and sets energy to 4.
        Assert.Equal((1, 4, 0, hand + 1), (F.Me.GetPowerAmount<Mlxjtz>(), F.Energy, F.Mana, F.Pile(PileType.Hand).Count));
        Host.SetHp(60);
        Host.Play("Mljy");
        // Mljy heals 1, from 60 to 61, and Mlyq rises to 2.
        Assert.Equal((61, 2), (F.Me.CurrentHp, F.Me.GetPowerAmount<Mlyq>()));
    }

    [Fact]
    public void MldcjbStunsOnlyEnemiesPushedBelowHalf()
    {
        var enemies = F.Start("Nibbit", "Nibbit");
        Host.Damage(5, 2);
        F.Mana = 4;
        Host.Hand("Mldcjb");
        Host.Play("Mldcjb");
        // Each Nibbit takes 15. Enemy 1 ends at 15, exactly half, and is not stunned. Enemy 2
        // starts at 25, ends at 10 and is stunned.
        Assert.Equal((15, false, 10, true), (enemies[0].CurrentHp, enemies[0].IsStunned, enemies[1].CurrentHp, enemies[1].IsStunned));
    }

    [Theory]
    [InlineData("Mldjj", 2, 5)]
    [InlineData("Mlfm", 2, 5)]
    [InlineData("Mlfz", 0, 1)]
    [InlineData("Mlkgpb", 4, 3)]
    [InlineData("Mlhddl", 0, 1)]
    public void RestraintCardsWaitForAHandWithoutCurses(string name, int manaCost, int amount)
    {
        F.Start();
        F.Mana = 4;
        Host.Hand(name);
        // The opening Mlcs01 curse in hand keeps these cards NotPlayable until DropCurses removes
        // it.
        Assert.Equal(UnplayableReason.NotPlayable, Host.Play(name));
        F.DropCurses();
        Assert.Equal(UnplayableReason.None, Host.Play(name));
        // Exactly one of the listed powers must be present after the play.
        var power = F.Me.Powers.Single(p => p is Mldjjnl or Mlfmpower or Mlfzjn or Mlgcjz or Mlhddlpower);
        // Other cards leave 4 less their mana cost, but Mlhddl leaves 37.
        Assert.Equal((amount, name == "Mlhddl" ? 37 : 4 - manaCost), (power.Amount, F.Mana));
    }

    [Fact]
    public void MlhddlGainsPastTheCapThenShrinksAndBlocksOtherGains()
    {
        F.Start();
        F.DropCurses();
        var card = Host.Hand("Mlhddl", "Mlbm")[0];
        Host.Play("Mlhddl");
        Host.Play("Mlbm");
        // From the opening 3, mana reaches 36. Mlbm then adds only its lust, 1 to 3, and the
        // card's CurrentManaGain reads 31.
        Assert.Equal((36, 31, 3), (F.Mana, ((Mlhddl)card).CurrentManaGain, F.Me.GetPowerAmount<Mlyq>()));
    }

    [Fact]
    public void MlfmPowersMldjAndMldjlxBleeds()
    {
        var enemy = F.Start()[0];
        F.DropCurses();
        Host.Hand("Mlfm", "Mldjlx", "Mldj");
        Host.Play("Mlfm");
        Host.Play("Mldj", 1);
        // With Mlfm played, Mldj takes the Nibbit from 30 to 19.
        Assert.Equal(19, enemy.CurrentHp);
        F.Wait(PlayerCmd.GainEnergy(1, Host.Player));
        Host.Play("Mldjlx", 1);
        // Mldjlx then takes it to 7 and leaves 3 Mllxnl.
        Assert.Equal((7, 3), (enemy.CurrentHp, enemy.GetPowerAmount<Mllxnl>()));
    }

    [Fact]
    public void MldrCardsReachAnotherPlayerAndOnTheCasterOnlyHealOrDoNothing()
    {
        // Seed 15 rolls the poison (25%) and the Mlmd (50%) for another player.
        Host.StartRun("EvrevelCharacter", 15);
        // The second player is the target reached with index -1.
        var ally = Host.AddPlayer("EvrevelCharacter");
        Host.Fight("Nibbit");
        F.Wait(PlayerCmd.GainGold(80, Host.Player));
        F.Wait(PlayerCmd.GainEnergy(3, Host.Player));
        Host.SetHp(40);
        F.Wait(CreatureCmd.SetCurrentHp(ally.Creature, 40));
        Host.Hand("Mldr01", "Mldr01", "Mldr02", "Mldr02");
        Host.Play("Mldr01");
        Host.Play("Mldr01", -1);
        // The untargeted Mldr01 lands on the caster and only heals. Gold goes down to 20, hp to
        // 58, and no poison is added.
        Assert.Equal((20, 58, 70, 0), (Host.Player.Gold, F.Me.CurrentHp, F.Me.MaxHp, F.Me.GetPowerAmount<PoisonPower>()));
        // The one at -1 heals the ally from 40 to 58 and adds the seeded 7 poison.
        Assert.Equal((58, 70, 7), (ally.Creature.CurrentHp, ally.Creature.MaxHp, ally.Creature.GetPowerAmount<PoisonPower>()));
        Host.Play("Mldr02", 0);
        // Mldr02 at 0 spends the energy but leaves Mlyq at 1 and the ally's 3 energy unchanged.
        Assert.Equal((0, 1, 3), (F.Energy, F.Me.GetPowerAmount<Mlyq>(), ally.PlayerCombatState!.Energy));
        F.Wait(PlayerCmd.GainEnergy(2, Host.Player));
        Host.Play("Mldr02", -1);
        // At -1 it gives the ally 3 energy and 8 Mlmd, and raises the caster's Mlyq to 4.
        Assert.Equal((0, 4, 6, 8), (F.Energy, F.Me.GetPowerAmount<Mlyq>(), ally.PlayerCombatState!.Energy, ally.Creature.GetPowerAmount<Mlmd>()));
        Host.Hand("Mldr01");
        // A further Mldr01 now reports the NotPlayable flag.
        Assert.True(Host.Play("Mldr01").HasFlag(UnplayableReason.NotPlayable));
    }

    [Fact]
    public void MlfcSealsAHandCardInAPotion()
    {
        F.Start();
        var mlfy = F.Pile(PileType.Hand).First(c => c is Mlfy);
        Host.Hand("Mlfc");
        // Queues the hand index of the opening Mlfy, so Mlfc's choice seals that card.
        Host.Choose(F.Pile(PileType.Hand).ToList().IndexOf(mlfy));
        Host.Play("Mlfc");
        Assert.Equal((0, 10, "Mlfcpotion"), (F.Mana, Host.Player.Deck.Cards.Count, string.Join(" ", Host.Player.Potions.Select(p => p.GetType().Name))));
        Assert.DoesNotContain(mlfy, Host.Player.PlayerCombatState!.AllCards);
        // The sealed card leaves combat and its deck copy leaves the run deck; all mana is spent
        // and Mlfcpotion is the only potion.
        Assert.DoesNotContain(mlfy.DeckVersion, Host.Player.Deck.Cards);
    }

    [Fact]
    public void MlhbBribesAnEnemyAwayOrTurnsItsNextMove()
    {
        var enemies = F.Start("Nibbit", "Nibbit");
        F.Wait(PlayerCmd.GainGold(400, Host.Player));
        F.Wait(PlayerCmd.GainEnergy(1, Host.Player));
        Host.Damage(15, 1);
        Host.Hand("Mlhb", "Mlhb");
        Host.Play("Mlhb", 1);
        // The first Mlhb makes the damaged enemy 1 escape and leaves 250 gold.
        Assert.Equal((250, true), (Host.Player.Gold, enemies[0].HasEscaped));
        // Index 1 now reaches the other Nibbit, whose forced move is checked next.
        Host.Play("Mlhb", 1);
        var move = enemies[1].Monster!.NextMove!.Id;
        // The second Mlhb costs no gold.
        Assert.Equal(250, Host.Player.Gold);
        Assert.StartsWith("MLHB_ATTACK_TYPE", move);
        Host.EndTurn();
        // The move id's last character gives the type. Type 0 leads to Mlyq 6 and a Mljy card;
        // type 1 leads to Mlyq 3 and a Mlcs05ys. In both, hp stays 70 and the foe returns to
        // ATTACK.
        var type0 = move.EndsWith('0');
        Assert.Equal((type0 ? 6 : 3, 70, "ATTACK"), (F.Me.GetPowerAmount<Mlyq>(), F.Me.CurrentHp, enemies[1].Monster!.NextMove!.Id));
        Assert.Contains(Host.Player.PlayerCombatState!.AllCards, c => type0 ? c is Mljy : c is Mlcs05ys);
    }

    [Fact]
    public void MlhflyGrowsWithEachOtherCardPlayedThisTurn()
    {
        var enemy = F.Start()[0];
        Host.Hand("Mlcs05ys", "Mlcs05ys", "Mlcs05ys", "Mlhfly");
        for (var i = 0; i < 3; i++) Host.Play("Mlcs05ys");
        Host.Play("Mlhfly");
        // After three other plays this turn, Mlhfly takes the Nibbit from 30 to 11 and applies one
        // Mljqzs.
        Assert.Equal((11, 1), (enemy.CurrentHp, enemy.GetPowerAmount<Mljqzs>()));
    }

    [Fact]
    public void MlhylzShufflesInFreeUnlockedMltxAttacks()
    {
        // With nothing unlocked, Mlhylz leaves the draw pile exactly as it was.
        UnlockState.Current = new UnlockState();
        F.Start();
        F.Mana = 10;
        Host.Hand("Mlhylz");
        var draw = F.Pile(PileType.Draw).ToList();
        Host.Play("Mlhylz");
        Assert.Equal(draw, F.Pile(PileType.Draw));
        // Ending an Ironclad run opens the epoch; after that the same card adds three Mltx attacks
        // that cost 0.
        Host.StartRun("Ironclad");
        RunManager.Instance.EndRun(false);
        F.Start();
        F.Mana = 5;
        draw = F.Pile(PileType.Draw).ToList();
        Host.Hand("Mlhylz");
        Host.Play("Mlhylz");
        var added = F.Pile(PileType.Draw).Except(draw).ToList();
        Assert.Equal(3, added.Count);
        Assert.All(added, c => Assert.True(c.Type == CardType.Attack && c.CanonicalKeywords.Contains(MyKeywords.Mltx) && c.GetEnergyCostWithModifiers() == 0));
        // The reset at the end keeps the opened pool from leaking into other tests.
        UnlockState.Current = new UnlockState();
    }

    [Fact]
    public void MljdnzCutsAQuarterAndBleedsByTheTriangleRoot()
    {
        var enemy = F.Start()[0];
        F.Bulk(enemy, 100);
        Host.Hand("Mljdnz");
        Host.Play("Mljdnz", 1);
        // A quarter of 100 takes the enemy to 75, and 12 Mllxnl and 12 Strength are applied.
        Assert.Equal((75, 12, 12), (enemy.CurrentHp, enemy.GetPowerAmount<Mllxnl>(), enemy.GetPowerAmount<StrengthPower>()));
    }

    [Fact]
    public void MljkClearsCursesForEnergyAndDraws()
    {
        F.Start();
        var hand = F.Pile(PileType.Hand).Count;
        Host.Hand("Mljk");
        Host.Play("Mljk");
        // Mljk leaves Mlyq 5 and energy 2, adds one card to the hand net of itself, and exhausts
        // two cards.
        Assert.Equal((5, 2, hand + 1, 2), (F.Me.GetPowerAmount<Mlyq>(), F.Energy, F.Pile(PileType.Hand).Count, F.Pile(PileType.Exhaust).Count));
    }

    [Fact]
    public void MljrfbHitsXTimesAndExhaustsUpToTwoXCurses()
    {
        var enemy = F.Start()[0];
        // Energy drops from 3 to 1 before the play.
        F.Wait(PlayerCmd.LoseEnergy(2, Host.Player));
        Host.Hand("Mljrfb", "Mlcs02");
        Host.Play("Mljrfb");
        // One hit takes 30 to 27. Two cards are exhausted, and no curse is left in the hand or
        // draw pile.
        Assert.Equal((27, 2, 1), (enemy.CurrentHp, F.Pile(PileType.Exhaust).Count, F.Pile(PileType.Hand).Concat(F.Pile(PileType.Draw)).Count(F.IsCurse)));
    }

    [Fact]
    public void MljwMlkgljAndMllcgyApplyTheirPowers()
    {
        var enemy = F.Start()[0];
        F.Mana = 10;
        F.Wait(PlayerCmd.GainEnergy(2, Host.Player));
        var cards = Host.Hand("Mljw", "Mlkglj", "Mlkglj", "Mllcgy");
        // Only the second Mlkglj is upgraded; it turns the Mlgm from the first into Mlgm2.
        CardCmd.Upgrade(cards[2]);
        Host.Play("Mljw");
        Host.Play(cards[1]);
        // Mljw and the plain Mlkglj leave 6 of the 10 mana, Mljwnl 3 and Mlgm 1.
        Assert.Equal((6, 3, 1), (F.Mana, F.Me.GetPowerAmount<Mljwnl>(), F.Me.GetPowerAmount<Mlgm>()));
        Host.Play(cards[2]);
        Assert.Equal((0, 1), (F.Me.GetPowerAmount<Mlgm>(), F.Me.GetPowerAmount<Mlgm2>()));
        Host.Play("Mllcgy", 1);
        // Mllcgy leaves 5 Mllxnl and 5 Mlmd on the target and lifts Mlyq from 1 to 2.
        Assert.Equal((5, 5, 2), (enemy.GetPowerAmount<Mllxnl>(), enemy.GetPowerAmount<Mlmd>(), F.Me.GetPowerAmount<Mlyq>()));
    }

    [Fact]
    public void MllcgyAddsNoLustFromFiveOn()
    {
        F.Start();
        Host.ApplyPower("Mlyq", 4);
        Host.Hand("Mllcgy");
        Host.Play("Mllcgy", 1);
        // Starting from 1 plus 4, Mlyq stays at 5.
        Assert.Equal(5, F.Me.GetPowerAmount<Mlyq>());
    }

    [Fact]
    public void MllqzbExhaustsChosenCursesForLustAndNumbness()
    {
        var enemies = F.Start("Nibbit", "Nibbit");
        Host.Hand("Mllqzb", "Mlcs02");
        // Queues hand indices 0 and 1 for Mllqzb's pick.
        Host.Choose(0, 1);
        Host.Play("Mllqzb");
        // The two picks lift Mlyq from 1 to 3, put 10 Mlmd on each Nibbit and exhaust two cards.
        Assert.Equal((3, 10, 10, 2), (F.Me.GetPowerAmount<Mlyq>(), enemies[0].GetPowerAmount<Mlmd>(), enemies[1].GetPowerAmount<Mlmd>(), F.Pile(PileType.Exhaust).Count));
    }

    [Theory]
    [InlineData("Mllz", 0, 6, 1)]
    [InlineData("Mllzsj", 0, 5, 1)]
    [InlineData("Mllzsj", 1, 0, 2)] // Mlxhtz: each hit costs 2, so the 8 mana left after the card's cost buys the extra hits that kill
    public void MllzCardsSpendManaForExtraHits(string name, int mlxhtz, int hpLeft, int manaLeft)
    {
        var enemy = F.Start()[0];
        F.Mana = 10;
        if (mlxhtz > 0) Host.ApplyPower("Mlxhtz", mlxhtz);
        Host.Hand(name);
        Host.Play(name, 1);
        // Without Mlxhtz both cards end with 1 mana left, at 6 and 5 enemy hp.
        Assert.Equal((hpLeft, manaLeft), (enemy.CurrentHp, F.Mana));
    }

    [Fact]
    public void Mlcsyq1SpendsLustAndManaOnHitsAndBlocksOtherPlays()
    {
        var enemy = F.Start()[0];
        Host.ApplyPower("Mlyq", 11);
        F.Mana = 10;
        Host.Hand("Mlcsyq1");
        // While Mlcsyq1 is in hand, Mlfy is blocked by a listener.
        Assert.Equal(UnplayableReason.BlockedByListener, Host.Play("Mlfy"));
        Host.Play("Mlcsyq1");
        // Mlyq goes from 11 to 2, all 10 mana is spent, and Mlnl1 rises from 2 to 4.
        Assert.Equal((2, 0, 4), (F.Me.GetPowerAmount<Mlyq>(), F.Mana, F.Me.GetPowerAmount<Mlnl1>()));
        // The Nibbit goes from 30 to 10 with 5 Mlmd.
        Assert.Equal((10, 5), (enemy.CurrentHp, enemy.GetPowerAmount<Mlmd>()));
    }

    [Fact]
    public void Mlcsyq1HitsOnlyLivingEnemiesOnceOneDies()
    {
        var enemies = F.Start("Nibbit", "Nibbit");
        // Enemy 1 is left at 1 hp, so the first hit kills it and the rest must land on enemy 2.
        Host.Damage(29, 1);
        Host.ApplyPower("Mlyq", 11);
        F.Mana = 10;
        Host.Hand("Mlcsyq1");
        Host.Play("Mlcsyq1");
        Assert.Equal((true, 13), (enemies[0].IsDead, enemies[1].CurrentHp)); // the 20 damage, less the hit that killed
    }
}
