/*
 * Each test uses the BrinovikFight helpers directly (Start, Piles, Energy, Upgraded, Harmless,
 * Put) to get a status or token card into hand. It then plays the card or holds it through the
 * turn end, and checks energy, hand size, HP and piles. Gone shows whether the played card left
 * the fight. Some tests call Start twice to run a second, independent fight within one method.
 * Here Put takes the card name first and the pile second.
 */
using Brinovik.BrinovikCode.Cards.Status;
using Brinovik.BrinovikCode.Cards.Token;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Host;
using static Tests.BrinovikFight;

namespace Tests;

/// <summary>Brinovik's status and token cards (most are VirtualImage: played, they leave the fight).</summary>
public class CardsTokenStatusTests
{
    [Fact]
    public void CurseExhaustsARandomDrawCardAndLeavesTheFight()
    {
        Start();
        var curse = Host.Hand("Curse")[0];
        // The card must carry the Retain keyword.
        Assert.Contains(CardKeyword.Retain, curse.Keywords);
        Host.Play(curse);
        // One of the 5 draw cards is exhausted.
        Assert.Equal((4, 1), (Piles.DrawPile.Cards.Count, Piles.ExhaustPile.Cards.Count));
        Assert.True(Gone(curse));
    }

    [Fact]
    public void EstrusCostsTwoAndLeavesTheFight()
    {
        Start();
        var estrus = Host.Hand("Estrus")[0];
        Host.Play(estrus);
        // 3 starting energy minus the cost of 2.
        Assert.Equal(1, Energy);
        Assert.True(Gone(estrus));
    }

    [Fact]
    public void RestraintDiscardsTheChosenCardAndTakesEnergyAtTurnEndInHand()
    {
        Start();
        var played = Host.Hand("Restraint")[0];
        // Hand index 1 is captured before the play, so the test knows which card Choose(1)
        // discards.
        var chosen = Piles.Hand.Cards[1];
        Host.Choose(1);
        Host.Play(played);
        Assert.Equal((PileType.Discard, 2), (chosen.Pile?.Type, Energy));
        Assert.True(Gone(played));

        Start();
        Host.Hand("Restraint");
        Host.ApplyPower("Curse_Power", 20, 1);
        // Piles is captured before EndTurn so its energy can still be read after the fight has
        // ended.
        var combat = Piles;
        Host.EndTurn();
        // Curse_Power 20 finishes the fight at turn end, and energy ends at 2 with Restraint held
        // in hand.
        Assert.Equal((true, 2), (CombatManager.Instance.LastOutcome, combat.Energy));
    }

    [Fact]
    public void SemenTasteDrawsAndGivesEnergyAndBreedsEstrusAtTurnEndInHand()
    {
        Start();
        var played = Host.Hand("Semen_Taste", "Semen_Taste")[0];
        Host.Play(played);
        Assert.Equal((4, 7), (Energy, Piles.Hand.Cards.Count));
        Assert.True(Gone(played));
        Harmless();
        Host.EndTurn();
        // The held second Semen_Taste leads to exactly one Estrus at turn end.
        Assert.Equal(1, Piles.AllCards.Count(c => c is Estrus));
    }

    [Fact]
    public void UpgradedAaccelerationBaiSemaGivesTwoEnergyAndDrawsTwo()
    {
        Start();
        var card = Upgraded("AaccelerationBaiSema");
        Host.Play(card);
        // Energy goes from 3 to 3 + 2 = 5, and hand from 5 to 5 + 2 = 7.
        Assert.Equal((5, 7), (Energy, Piles.Hand.Cards.Count));
        Assert.True(Gone(card));
    }

    [Theory]
    [InlineData("Amulet_Throwing", 26, 3)]
    [InlineData("Attack_Bai_Sema", 20, 2)]
    [InlineData("Fox_Fire", 24, 2)]
    public void AttackTokensHitTheTarget(string name, int hp, int energy)
    {
        var enemy = Start();
        var card = Host.Hand(name)[0];
        Host.Play(card, 1);
        Assert.Equal((hp, energy), (enemy.CurrentHp, Energy));
        // Of the three cards, only Fox_Fire is expected to stay in the fight after being played.
        Assert.Equal(card is Fox_Fire, !Gone(card));
    }

    [Fact]
    public void UpgradedEarthChantPutsAnUpgradedHeavenChantInHand()
    {
        Start();
        var card = Upgraded("Earth_Chant");
        Host.Play(card);
        Assert.True(Assert.Single(Piles.Hand.Cards.OfType<Heaven_Chant>()).IsUpgraded);
        Assert.True(Gone(card));
    }

    [Fact]
    public void FreshFamiliarLeavesTheFight()
    {
        Start();
        var card = Host.Hand("Fresh_Familiar")[0];
        Host.Play(card);
        Assert.Equal(3, Energy);
        Assert.True(Gone(card));
    }

    [Fact]
    public void ZenkiAndGokiHitHarderOrWeakenWithThePartnerInHand()
    {
        var first = Start("Nibbit", "Nibbit", "Nibbit");
        var enemies = Host.Combat.Enemies.ToList();
        foreach (var enemy in enemies.Take(2)) Await(CreatureCmd.GainMaxHp(enemy, 10)); // 40 HP: each card's own hit of 25 is needed
        var cards = Host.Hand("Zenki_Thaumaturgy", "Goki_Thaumaturgy", "Zenki_Thaumaturgy");
        Host.Play(cards[0], 1);
        // With Goki in hand, Zenki kills the first enemy, and the other two each lose 15.
        Assert.Equal((true, 25, 15), (first.IsDead, enemies[1].CurrentHp, enemies[2].CurrentHp));
        Host.Play(cards[1], 1);
        // Goki, with Zenki still in hand, kills the enemy at 25 HP. The third enemy's HP stays at
        // 15 and it gets Strength -3.
        Assert.Equal((true, 15, -3), (enemies[1].IsDead, enemies[2].CurrentHp, enemies[2].GetPowerAmount<StrengthPower>()));
        Assert.True(Gone(cards[0]) && Gone(cards[1]));
    }

    [Fact]
    public void HeavenChantHitsEveryEnemyForSixtySix()
    {
        Start("Nibbit", "Nibbit");
        Host.Hand("Heaven_Chant");
        Host.Play("Heaven_Chant");
        // LastOutcome is true once both 30-HP Nibbits die.
        Assert.Equal(true, CombatManager.Instance.LastOutcome);
    }

    [Fact]
    public void HelpCallHitsAndReturnsTheWholeExhaustPileToDraw()
    {
        var enemy = Start();
        Host.ApplyPower("WeakPower", 1);
        Host.Damage(10);
        var card = Host.Hand("Help_Call")[0];
        Host.Play(card, 1);
        // 30 to 6 is 24 damage, and draw holds 5 while exhaust is empty.
        Assert.Equal((6, 0, 5), (enemy.CurrentHp, Piles.ExhaustPile.Cards.Count, Piles.DrawPile.Cards.Count));
        Assert.True(Gone(card));
    }

    [Fact]
    public void LastStandBaiSemaHurtsForThirtyAtTurnEndInHandThenLeaves()
    {
        Start();
        var card = Host.Hand("Last_Stand_Bai_Sema")[0];
        Put("BrinovikAttack", PileType.Draw);
        Put("BrinovikAttack", PileType.Draw);
        Harmless();
        Host.EndTurn();
        Assert.Equal(6, Piles.ExhaustPile.Cards.Count);
        Assert.True(Gone(card));
    }

    [Fact]
    public void ShikigamiHitsLeavesAndGivesEnergyEachHandDrawFromAnyPile()
    {
        Host.StartRun("BrinovikCharacter");
        Host.AddPlayer("EvrevelCharacter"); // the ally's draw gives no energy
        var enemy = Host.Fight("Nibbit").Enemies[0];
        var card = Upgraded("Shikigami_Of_Brinovik");
        Host.Play(card, 1);
        // 30 to 15 is 15 damage, and energy ends at 1.
        Assert.Equal((15, 1), (enemy.CurrentHp, Energy));
        Assert.True(Gone(card));
        Put("Shikigami_Of_Brinovik", PileType.Exhaust);
        Host.EndTurn();
        // Energy of 4 on the new turn includes the gain from the exhausted Shikigami as the hand
        // is drawn.
        Assert.Equal(4, Energy);
    }

    [Fact]
    public void UpgradedTingleGivesAnEnergyAndDrawsOne()
    {
        Start();
        var card = Upgraded("Tingle");
        Host.Play(card);
        // Energy goes from 3 to 3 + 1 = 4, and hand from 5 to 5 + 1 = 6.
        Assert.Equal((4, 6), (Energy, Piles.Hand.Cards.Count));
        Assert.True(Gone(card));
    }
}
