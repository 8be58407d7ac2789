/*
 * Each test starts an EvrevelCharacter run and applies powers with Host.ApplyPower, where a third
 * argument picks the target, 1 being the first enemy. It then ends turns or deals damage and
 * checks HP, power amounts, energy, mana and piles. The internal static helpers are shared with
 * PowersHooksTests through a static using. Numbers in the assertions follow from a Nibbit with 30
 * HP, a player with 70 HP and 3 starting mana.
 */
using EVREVEL.Scripts;
using EVREVEL.Scripts.Powers;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Host;
using STS2RitsuLib.Combat.SecondaryResources;

namespace Tests.Evrevel;

/// <summary>EVREVEL powers driven by turn starts and ends, damage and death.</summary>
public class PowersTests
{
    internal static Creature Me => Host.Player.Creature;
    /// <summary>
    /// Foe is the first enemy of the current combat.
    /// </summary>
    internal static Creature Foe => Host.Combat.Enemies[0];
    internal static int Mana => SecondaryResourceCmd.Get(Host.Player, ManaConstants.FullId);
    /// <summary>
    /// Lists a pile's cards by type name so that assertions compare names.
    /// </summary>
    internal static List<string> Pile(PileType pile) => pile.GetPile(Host.Player).Cards.Select(c => c.GetType().Name).ToList();

    internal static void Start(params string[] monsters)
    {
        Host.StartRun("EvrevelCharacter");
        // With no monsters given, the fight is against one Nibbit.
        Host.Fight(monsters.Length == 0 ? ["Nibbit"] : monsters);
    }

    [Fact]
    public void BurnAndBleedHurtTheirOwnerAtItsTurnStartThenFade()
    {
        Start();
        Host.ApplyPower("Burn", 10, 1);
        Host.ApplyPower("Mllxnl", 3, 1);
        Host.EndTurn();
        // At the Nibbit's turn start, 10 Burn and 3 Mllxnl take it from 30 to 17. Burn then halves
        // to 5 and Mllxnl drops by 1 to 2.
        Assert.Equal((17, 5, 2), (Foe.CurrentHp, Foe.GetPowerAmount<Burn>(), Foe.GetPowerAmount<Mllxnl>()));
    }

    [Fact]
    public void MlsxnlShrinksMaxHpAndAttacksThenHalvesAfterTheOwnersTurn()
    {
        Start();
        Host.ApplyPower("Mlsxnl", 2, 1);
        // Two stacks cut max and current HP from 30 to 24. After the turn one stack is left and
        // both read 27.
        Assert.Equal((24, 24), (Foe.CurrentHp, Foe.MaxHp));
        Host.EndTurn();
        // The player at 66 means the Nibbit's attack did 4.
        Assert.Equal((66, 1, 27, 27), (Me.CurrentHp, Foe.GetPowerAmount<Mlsxnl>(), Foe.CurrentHp, Foe.MaxHp));
    }

    [Fact]
    public void MlgwrhGivesTheStrengthBackAtTheOwnersTurnEnd()
    {
        Start();
        Host.ApplyPower("StrengthPower", -3, 1);
        Host.ApplyPower("Mlgwrh", 3, 1);
        Host.EndTurn();
        // The −3 Strength comes back to 0 and Mlgwrh is removed.
        Assert.Equal((0, false), (Foe.GetPowerAmount<StrengthPower>(), Foe.HasPower<Mlgwrh>()));
    }

    [Fact]
    public void RageCutsTheOwnersDamageAndSatisfiedTheDamageItTakesEachForOneTurn()
    {
        Start();
        Host.ApplyPower("Rage", 1, 1);
        Host.ApplyPower("Satisfied", 1, 1);
        Host.Play("Mldj", 1);
        // Satisfied on the Nibbit makes Mldj do 4, leaving 26. Under Rage the Nibbit's attack
        // leaves the player at 70, and both powers are gone after the turn.
        Assert.Equal(26, Foe.CurrentHp);
        Host.EndTurn();
        Assert.Equal((70, false, false), (Me.CurrentHp, Foe.HasPower<Rage>(), Foe.HasPower<Satisfied>()));
    }

    [Fact]
    public void TooSpicyBurnsWhomItHitsAndItsOwnerAtItsTurnEnd()
    {
        Start();
        Host.ApplyPower("TooSpicy", 10, 1);
        Host.EndTurn();
        // The Nibbit loses 10 HP and drops the power, and its hit leaves the player at 58 with 3
        // Burn.
        Assert.Equal((20, false, 58, 3), (Foe.CurrentHp, Foe.HasPower<TooSpicy>(), Me.CurrentHp, Me.GetPowerAmount<Burn>()));
    }

    /// <summary>
    /// Rows: one stack at 10 mana charges to 2 and leaves 2 energy. Four stacks at 10 mana pay out
    /// Mlmpfs, reset to 0 and leave 3 energy. One stack at 3 mana ends at 0 with no payout.
    /// </summary>
    [Theory]
    [InlineData(1, 10, 2, 2, false)]
    [InlineData(4, 10, 3, 0, true)]
    [InlineData(1, 3, 3, 0, false)]
    public async Task MlmpcnChargesOnEightManaAtTurnEndAndPaysOutAtFive(int stacks, int mana, int energy, int after, bool payoff)
    {
        Start();
        await SecondaryResourceCmd.Set(Host.Player, ManaConstants.FullId, mana);
        Host.ApplyPower("Mlmpcn", stacks);
        Host.EndTurn();
        Assert.Equal((energy, after, payoff), (Host.Player.PlayerCombatState!.Energy, Me.GetPowerAmount<Mlmpcn>(), Pile(PileType.Hand).Contains("Mlmpfs")));
    }

    [Fact]
    public void MlszxxHealsAndGivesManaNextTurnUnlessHurtFirst()
    {
        Start();
        Host.SetHp(50);
        // Rage on the Nibbit keeps its attack from hurting the player, so the heal of 3 (50 to 53)
        // and 10 mana arrive at the turn.
        Host.ApplyPower("Rage", 1, 1);
        Host.ApplyPower("Mlszxx", 3);
        Host.EndTurn();
        Assert.Equal((53, 10, false), (Me.CurrentHp, Mana, Me.HasPower<Mlszxx>()));
        Host.ApplyPower("Mlszxx", 3);
        // Any damage before the next turn removes Mlszxx.
        Host.Damage(1);
        Assert.False(Me.HasPower<Mlszxx>());
    }

    [Theory]
    [InlineData(false, 72, 8)]
    [InlineData(true, 74, 16)]
    public void MlxjtzSpendsAStackOnAnUnblockedHitForMaxHpAndVigor(bool mlmllbnl, int maxHp, int vigor)
    {
        Start();
        if (mlmllbnl) Host.ApplyPower("Mlmllbnl", 1);
        Host.ApplyPower("Mlxjtz", 1);
        // A 5-damage hit with no block spends the one stack and gives 2 max HP and 8 Vigor; with
        // Mlmllbnl it gives 4 and 16.
        Host.Damage(5);
        Assert.Equal((maxHp, vigor, false), (Me.MaxHp, Me.GetPowerAmount<VigorPower>(), Me.HasPower<Mlxjtz>()));
    }

    [Fact]
    public void CscsfpowerRupturesTwoCardsPerStackOnAnUnblockedHit()
    {
        Start();
        Host.ApplyPower("Cscsfpower", 1);
        Host.Damage(5);
        Assert.Equal((2, false), (Pile(PileType.Exhaust).Count, Me.HasPower<Cscsfpower>()));
        // The rupture leaves the Nibbit's max HP between 20 and 25.
        Assert.InRange(Foe.MaxHp, 20, 25);
    }

    [Fact]
    public void MldjjnlAnswersAHitWithTheCurrentMana()
    {
        Start();
        Host.ApplyPower("Mldjjnl", 2);
        Host.EndTurn();
        // The Nibbit's attack is answered with damage equal to the current 3 mana, taking it from
        // 30 to 27 and spending one of the two stacks.
        Assert.Equal((27, 1), (Foe.CurrentHp, Me.GetPowerAmount<Mldjjnl>()));
    }

    [Fact]
    public void MlxhlspowerMakesCardHitsBleedForOneRound()
    {
        Start();
        Host.ApplyPower("Mlxhlspower", 3);
        Host.Play("Mldj", 1);
        // Three stacks put 3 Mllxnl on the Nibbit that Mldj hit.
        Assert.Equal(3, Foe.GetPowerAmount<Mllxnl>());
        Host.EndTurn();
        Assert.False(Me.HasPower<Mlxhlspower>());
    }

    [Fact]
    public void MlfzjnRaisesMaxEnergyAndGivesManaAndHpEachTurn()
    {
        Start();
        Host.SetHp(60);
        Host.ApplyPower("Mlfzjn", 1);
        Host.EndTurn();
        // After one turn, energy and max energy are 4, HP has gone from 60 to 55 and mana is 7.
        Assert.Equal((4, 4, 55, 7), (Host.Player.PlayerCombatState!.Energy, Host.Player.PlayerCombatState.MaxEnergy, Me.CurrentHp, Mana));
    }

    [Fact]
    public void Mlnl1AddsTheCurseOfItsLevelEachTurnAndMirrorsItOnMlyw()
    {
        Start();
        Host.ApplyPower("Mlnl1", 2);
        // After 2 Mlnl1 is applied, Mlyw mirrors a value of 4.
        Assert.Equal(4, Host.Player.GetRelic<EVREVEL.Scripts.Relics.Mlyw>()!.EVREVEL_StoredMlnl1);
        // Curses are counted before the turn, so the test checks for exactly one more Mlcs01 along
        // with an Mlcs03 in hand.
        var curses = Host.Player.PlayerCombatState!.AllCards.Count(c => c is EVREVEL.Scripts.Cards.Mlcs01);
        Host.EndTurn();
        Assert.Contains("Mlcs03", Pile(PileType.Hand));
        Assert.Equal(curses + 1, Host.Player.PlayerCombatState!.AllCards.Count(c => c is EVREVEL.Scripts.Cards.Mlcs01));
    }

    [Theory]
    [InlineData(7, 0, "Mlmllb Mlcsyq2")]
    [InlineData(11, 0, "Mlmllb Mlcsyq1")]
    [InlineData(7, 1, "Mlmllb")]
    public void MlyqGivesCardsByItsThresholdsAndMlgcjzBlocksTheClimax(int add, int mlgcjz, string cards)
    {
        Start();
        // With the fight's starting 1 Mlyq, adding 7 reaches 8 and adding 11 reaches 12. One
        // Mlgcjz stops the Mlcsyq2 that 8 would give, and Mlgcjz is gone after the turn.
        Host.ApplyPower("Mlyq", add);
        if (mlgcjz > 0) Host.ApplyPower("Mlgcjz", mlgcjz);
        Host.EndTurn();
        Assert.Equal(cards, string.Join(" ", Pile(PileType.Hand).Where(n => n.StartsWith("Mlmllb") || n.StartsWith("Mlcsyq"))));
        Assert.False(Me.HasPower<Mlgcjz>());
    }

    [Fact]
    public void MlnqlxnlTurnsTheChosenHandCardIntoCszzAtTurnStart()
    {
        Start();
        Host.ApplyPower("Mlnqlxnl", 1);
        Host.EndTurn();
        Assert.Single(Pile(PileType.Hand), "Cszz");
    }

    [Fact]
    public void JelHungerBecomesFullWhichAddsStrengthEachTurnAndForcesTheFinalAttack()
    {
        Start("Mljlboss");
        // The second application brings the total to 40, which turns into 4 Full and sets
        // FINAL_ATTACK. After one turn the boss has 2 Strength and 3 Full.
        Host.ApplyPower("JelHunger", 39, 1);
        Host.ApplyPower("JelHunger", 1, 1);
        Assert.Equal((false, 4, "FINAL_ATTACK"), (Foe.HasPower<JelHunger>(), Foe.GetPowerAmount<Full>(), Foe.Monster!.NextMove!.Id));
        Host.EndTurn();
        Assert.Equal((2, 3), (Foe.GetPowerAmount<StrengthPower>(), Foe.GetPowerAmount<Full>()));
    }

    [Fact]
    public void MlzytxnlStunsItsOwnerAfterAnAttack()
    {
        Start();
        Host.ApplyPower("Mlzytxnl", 1, 1);
        Host.Play("Mldj", 1);
        Host.EndTurn();
        // The Nibbit hit by Mldj still attacks on its next turn (70 to 64), then is stunned
        // through the following one and loses the power.
        Assert.Equal((64, true), (Me.CurrentHp, Foe.HasPower<Mlzytxnl>()));
        Host.EndTurn();
        Assert.Equal((64, false), (Me.CurrentHp, Foe.HasPower<Mlzytxnl>()));
    }

    [Fact]
    public void DeliciousGivesTheKillerTheFoodsPotion()
    {
        Start("Cola");
        Host.ApplyPower("StrengthPower", 10);
        Host.Play("Mldj", 1);
        // Ten Strength makes Mldj lethal to the Cola.
        Assert.Contains(Host.Player.Potions, p => p is EVREVEL.Scripts.Potions.ColaPotion);
    }

    [Fact]
    public void TodaysMenuRollsACravingAndRageThenTripleStrikesOnTheLastFoodAndRewardsTheBossKill()
    {
        Start("Mljlboss", "Cola");
        Host.EndTurn();
        Assert.True(Foe.HasPower<Rage>() && (Foe.HasPower<WantCola>() || Foe.HasPower<WantFries>() || Foe.HasPower<WantHamburger>()));
        // Fifteen damage to target 2 kills the Cola, the last food, and the boss's move becomes
        // TRIPLE_STRIKE.
        Host.Damage(15, 2);
        Assert.Equal("TRIPLE_STRIKE", Foe.Monster!.NextMove!.Id);
        Host.Damage(Foe.CurrentHp, 1);
        Assert.Contains(Host.Run.PendingRewards, r => r is EVREVEL.Scripts.Rewards.MljlkcdReward);
    }

    /// <summary>
    /// The Nibbit eats at 5 HP. Its hit is 6 plus what the food gives: 16 with the cola's 10 Vigor,
    /// and 8 with the 2 Strength from a food it did not crave. Fries and hamburger heal it by 20.
    /// </summary>
    [Theory]
    [InlineData("WantCola", "Cola", 16, 0, true)]
    [InlineData("WantFries", "Fries", 6, 20, true)]
    [InlineData("WantHamburger", "Hamburger", 6, 20, true)]
    [InlineData("WantCola", "Hamburger", 8, 20, false)]
    public void WantPowersEatTheCravedFoodAtTheOwnersTurnStartElseEveryFood(string want, string food, int hit, int healed, bool satisfied)
    {
        Start("Nibbit", food);
        Host.Damage(25, 1);
        Host.ApplyPower(want, 1, 1);
        Host.EndTurn();
        // The cola's Vigor goes into the owner's move and is spent by it.
        Assert.Equal((1, 70 - hit, 0, 5 + healed, satisfied, satisfied ? 0 : 2), (Host.Combat.Enemies.Count, Me.CurrentHp,
            Foe.GetPowerAmount<VigorPower>(), Foe.CurrentHp, Foe.HasPower<Satisfied>(), Foe.GetPowerAmount<StrengthPower>()));
        // In every row the Nibbit ends with 1 JelHunger and without the craving.
        Assert.Equal((1, false), (Foe.GetPowerAmount<JelHunger>(), Foe.Powers.Any(p => p.GetType().Name == want)));
    }
}
