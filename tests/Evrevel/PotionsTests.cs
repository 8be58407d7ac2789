/*
 * Tests for potion effects on the player, on enemies, on the map and in combat, run through the
 * Host harness. The Fight helper starts a fresh EvrevelCharacter run and returns the enemies in
 * fight order. Use turns "Name target" strings into Host.UsePotion calls and fails the test with
 * the step text when a use is refused. Target 0 is the player and 1 onward are the enemies in
 * order. Assertions read HP, powers and mana through the Me, Mana and Of helpers.
 */
using EVREVEL.Scripts;
using EVREVEL.Scripts.Cards;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Relics;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Cards;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Host;
using STS2RitsuLib.Combat.SecondaryResources;

namespace Tests.Evrevel;

public class PotionsTests
{
    private static Creature Me => Host.Player.Creature;
    private static int Mana => SecondaryResourceCmd.Get(Host.Player, ManaConstants.FullId);
    private static int Of<T>(Creature c) where T : PowerModel => c.GetPowerAmount<T>();

    private static List<Creature> Fight(params string[] monsters)
    {
        Host.StartRun("EvrevelCharacter");
        return Host.Fight(monsters).Enemies.ToList();
    }

    private static void Use(params string[] potions)
    {
        foreach (var step in potions)
        {
            var words = step.Split(' ');
            // A step with no target word passes null, for potions used without a chosen target; a
            // word that is not a number makes int.Parse throw.
            Assert.True(Host.UsePotion(words[0], words.Length > 1 ? int.Parse(words[1]) : null), step);
        }
    }

    [Fact]
    public void FoodPotionsOnYourselfGiveTheirEffectAndTwoMaxHpPerFoodTemptation()
    {
        Fight("Nibbit");
        Host.Damage(30);
        Host.Hand("FoodTemptation", "FoodTemptation");
        Use("ColaPotion 0", "FriesPotion 0", "HamburgerPotion 0", "SpicyWingsPotion 0");
        // Four foods and two FoodTemptation cards give 4 × 2 × 2 = 16 of the 86 max HP; block,
        // Vigor and TooSpicy come from the foods themselves.
        Assert.Equal((76, 86, 15, 10, 10), (Me.CurrentHp, Me.MaxHp, Me.Block, Of<VigorPower>(Me), Of<TooSpicy>(Me)));
    }

    [Fact]
    public void FoodPotionsOnTheBossAddHungerAndOnlyTheCravedFoodSatisfiesIt()
    {
        var boss = Fight("Mljlboss")[0];
        Host.EndTurn();
        // After its first turn the boss craves the hamburger and has Rage. Fries and cola leave
        // both in place, though the cola's 15 block and 10 Vigor still land.
        Assert.Equal((1, 1), (Of<WantHamburger>(boss), Of<Rage>(boss)));
        Use("FriesPotion 1", "ColaPotion 1");
        Assert.Equal((1, 1, 15, 10), (Of<WantHamburger>(boss), Of<Rage>(boss), boss.Block, Of<VigorPower>(boss)));
        Use("HamburgerPotion 1", "SpicyWingsPotion 1");
        // The hamburger clears both the craving and Rage, and adds Satisfied and 4 JelHunger. The
        // wings add 10 TooSpicy and the boss ends at 470 HP.
        Assert.Equal((0, 0, 1, 4, 10, 470), (Of<WantHamburger>(boss), Of<Rage>(boss), Of<Satisfied>(boss), Of<JelHunger>(boss), Of<TooSpicy>(boss), boss.CurrentHp));
    }

    [Fact]
    public void MushroomsThrownAtEnemies()
    {
        // a is the Nibbit at target 1 and b the one at target 2.
        var (a, b) = Fight("Nibbit", "Nibbit") is [var x, var y] ? (x, y) : default;
        Use("Mlgcmg 1", "Mlzdys 1", "Mlnmmg 1", "Mljrmg 2", "Mlnqpw 2");
        Assert.Equal((20, 1, 15, 75), (Of<Mlmd>(a), Of<SlowPower>(a), Of<PoisonPower>(a), a.MaxHp));
        Assert.Equal((-10, 8, 25), (Of<StrengthPower>(b), Of<Mlsxnl>(b), b.MaxHp));
        Use("Mlmlmg 2");
        // The expected HP uses the mana read after Mlmlmg, so it ties the hit to 3 damage per
        // point of that mana.
        Assert.Equal(25 - 3 * Mana, b.CurrentHp);
    }

    [Fact]
    public void MlhmmgAtAnEnemyHitsEveryoneButYouAndOnYouHurtsAndGivesVigor()
    {
        var boss = Fight("Mljlboss")[0];
        Use("Mlhmmg 1");
        // Thrown at the boss it leaves the player at 70. Drunk by the player it costs 33 HP and
        // gives 66 Vigor.
        Assert.Equal((434, 70), (boss.CurrentHp, Me.CurrentHp));
        Use("Mlhmmg 0");
        Assert.Equal((37, 66), (Me.CurrentHp, Of<VigorPower>(Me)));
    }

    [Fact]
    public void MushroomsOnYourself()
    {
        Fight("Nibbit");
        var mlyw = Host.Player.GetRelic<Mlyw>()!;
        Use("Mlzdys 0", "Mlnmmg 0", "Mlmlmg 0");
        Assert.Equal((3, 5, 85, 13, 6), (Of<Mlgcjz>(Me), Of<PoisonPower>(Me), Me.MaxHp, mlyw.MaxMana, Mana));
        Use("Mljrmg 0");
        // Mljrmg drops MaxMana from 13 to 1 and mana to 1, while MaxHp rises from 85 to 109.
        Assert.Equal((1, 1, 109), (mlyw.MaxMana, Mana, Me.MaxHp));
        Use("Mlgcmg 0");
        Assert.Contains(Host.Player.PlayerCombatState!.ExhaustPile.Cards, c => c is Mlcsyq1);
    }

    [Fact]
    public void MlyymgSwapsHpPercentages()
    {
        var enemy = Fight("Nibbit")[0];
        // The player at 35 of 70 HP and the Nibbit at 3 of 30 trade shares, ending at 7 and 15.
        Host.Damage(35);
        Host.Damage(27, 1);
        Use("Mlyymg 1");
        Assert.Equal((7, 15), (Me.CurrentHp, enemy.CurrentHp));
    }

    [Fact]
    public void MlppslHitsAndBleedsEachEnemyAndMlmdmgMakesThemDealDazed()
    {
        var enemies = Fight("Nibbit", "Nibbit");
        // Both potions need no target and reach each Nibbit, leaving each with 10 HP, 6 Mllxnl and
        // the MLMDMG_ATTACK move.
        Use("Mlppsl", "Mlmdmg");
        Assert.All(enemies, e => Assert.Equal((10, 6, "MLMDMG_ATTACK"), (e.CurrentHp, Of<Mllxnl>(e), e.Monster!.NextMove.Id)));
        Host.EndTurn();
        // The two enemies' forced moves put 4 Dazed in the discard pile, after which their own
        // moves resume.
        Assert.Equal(4, Host.Player.PlayerCombatState!.DiscardPile.Cards.Count(c => c is Dazed));
        Assert.All(enemies, e => Assert.NotEqual("MLMDMG_ATTACK", e.Monster!.NextMove.Id));
    }

    [Fact]
    public void HealingAndCursePotions()
    {
        Fight("Nibbit");
        Host.Damage(50);
        Use("Mljbtt 0", "Mlmy 0");
        Assert.Equal((58, 18, 9), (Me.CurrentHp, Of<VigorPower>(Me), Of<Mlyq>(Me)));
        Host.ApplyPower("Mlyq", 3);
        // Mlqxys brings the curse level down to 2.
        Use("Mlqxys 0");
        Assert.Equal(2, Of<Mlyq>(Me));
    }

    [Fact]
    public void MlqcysMultipliesManaByTheCurseLevel()
    {
        Fight("Nibbit");
        Use("Mlqcys 0");
        Assert.Equal(6, Mana);
        Host.ApplyPower("Mlyq", 4);
        Use("Mlqcys 0");
        // After 4 more Mlyq the next Mlqcys still leaves mana at 6; only after Mlqxys does it
        // reach 10.
        Assert.Equal(6, Mana);
        Use("Mlqxys 0", "Mlqcys 0");
        Assert.Equal(10, Mana);
    }

    [Fact]
    public void AutomaticPotionsWorkOnTheMapAndCombatOnlyOnesWait()
    {
        Host.StartRun("EvrevelCharacter");
        var mlyw = Host.Player.GetRelic<Mlyw>()!;
        Host.Damage(10);
        Use("Mllyj", "Mlljys");
        // Mllyj and Mlljys work without a fight, but ColaPotion is refused there and stays in its
        // slot.
        Assert.False(Host.UsePotion("ColaPotion"));
        Assert.Equal((65, 13, 1, "ColaPotion"), (Me.CurrentHp, mlyw.MaxMana, mlyw.DisplayAmount, string.Join(" ", Host.Player.Potions)));
        Host.Fight("Nibbit");
        // The 13 max mana set on the map is the mana the fight starts with, and Mlnl1 starts at 1.
        Assert.Equal((13, 1), (Mana, Of<Mlnl1>(Me)));
        Host.ApplyPower("Mlnl1", 4);
        Use("Mlljys 0", "Mllyj");
        Assert.Equal((3, 16), (Of<Mlnl1>(Me), Mana));
    }

    [Fact]
    public void APotionNeedsATargetOfItsKindAndAFreeSlot()
    {
        Fight("Nibbit", "Nibbit");
        Host.Damage(100, 2);
        // Mlnqpw needs a living target: both no target and the dead second Nibbit fail, as do
        // Mljbtt aimed at an enemy and Cola with no target.
        Assert.False(Host.UsePotion("Mlnqpw"));
        Assert.False(Host.UsePotion("Mlnqpw", 2));
        Assert.False(Host.UsePotion("Mljbtt", 1));
        Assert.False(Host.UsePotion("ColaPotion"));
        // The refused potions fill the three slots, so Mlzdys fails for want of a slot.
        Assert.False(Host.UsePotion("Mlzdys", 1));
        Assert.Equal("Mlnqpw Mljbtt ColaPotion", string.Join(" ", Host.Player.Potions));
        Assert.True(Host.UsePotion("Mlnqpw", 0));
        Assert.Equal(8, Of<Mlsxnl>(Me));
    }
}
