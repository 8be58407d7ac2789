/*
 * Applies Brinovik powers directly with Host.ApplyPower, then triggers the hook each one waits on
 * and asserts on the outcome. The trigger is a played card, damage taken through Host.Damage, or
 * Host.EndTurn, and the outcome is read from piles, HP or power amounts. Calls with a third
 * argument of 1 are the ones whose power is read back from the enemy. The others are read from the
 * player. Start, Harmless, Piles and Count come from the statically imported BrinovikFight
 * helpers.
 */
using Brinovik.BrinovikCode.Cards.Token;
using Brinovik.BrinovikCode.Powers;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Host;
using static Tests.BrinovikFight;

namespace Tests;

/// <summary>Brinovik's powers, applied in a fight and their hooks reached.</summary>
public class PowersTests
{
    [Fact]
    public void BatheBodyAndMindReturnsARandomExhaustedCardToTheDrawBottomAtTurnStart()
    {
        Start();
        Host.ApplyPower("Bathe_Body_And_Mind_Power", 1);
        Host.Damage(15);
        // The exhaust pile is snapshotted after the damage fills it, so the card later found at
        // the draw pile bottom can be matched to one that was exhausted.
        var exhausted = Piles.ExhaustPile.Cards.ToList();
        Harmless();
        Host.EndTurn();
        Assert.Equal(2, Piles.ExhaustPile.Cards.Count);
        Assert.Contains(Piles.DrawPile.Cards[^1], exhausted);
    }

    [Fact]
    public void CrabCrotchHipSwingDanceTakesStrengthUntilTheEnemyTurnEnds()
    {
        var enemy = Start();
        Host.ApplyPower("CrabCrotchHipSwingDancePower", 8, 1);
        Assert.Equal(-8, enemy.GetPowerAmount<StrengthPower>());
        Host.EndTurn();
        Assert.Equal(0, Piles.ExhaustPile.Cards.Count);
        // No powers may remain, so both the dance power and the Strength it lowered must be gone
        // once the enemy turn passes. The empty exhaust pile is checked as well.
        Assert.Empty(enemy.Powers);
    }

    [Fact]
    public void CursePowerHurtsItsOwnerFivePercentOfMaxHpPerStackAtItsTurnStart()
    {
        var enemy = Start();
        Host.ApplyPower("Curse_Power", 3, 1);
        Host.EndTurn();
        // After the turn the enemy is at 26 HP and all 3 Curse_Power stacks remain; this hook does
        // not use up stacks.
        Assert.Equal((26, 3), (enemy.CurrentHp, enemy.GetPowerAmount<Curse_Power>()));
    }

    [Fact]
    public void ExpansionAaccelerationBaiSemaAddsAnAccelerationToTheDrawBottomOncePerTurnEnd()
    {
        Start();
        Host.ApplyPower("ExpansionAaccelerationBaiSemaPower", 1);
        Host.Hand("BrinovikBlock");
        Host.Play("BrinovikBlock");
        // Playing a card mid-turn must add nothing; the Acceleration appears only once EndTurn
        // runs, and exactly one copy at that.
        Assert.Equal(0, Count<AaccelerationBaiSema>(Piles.DrawPile));
        Harmless();
        Host.EndTurn();
        Assert.IsType<AaccelerationBaiSema>(Piles.DrawPile.Cards[^1]);
        Assert.Equal(1, Count<AaccelerationBaiSema>(Piles.DrawPile));
    }

    [Fact]
    public void FoxFireCandleAddsFoxFiresAndLittleFlameRaisesTheOnesInHandAtTurnStart()
    {
        Start();
        Host.ApplyPower("Fox_Fire_Candle_Power", 1);
        Host.ApplyPower("Little_Flame_Power", 4);
        Harmless();
        Host.EndTurn();
        var foxFire = Assert.Single(Piles.Hand.Cards.OfType<Fox_Fire>());
        // Candle puts exactly one Fox_Fire in hand at turn start, and Little_Flame's 4 stacks
        // raise its base damage to the asserted 10.
        Assert.Equal(10, foxFire.DynamicVars.Damage.BaseValue);
    }

    [Fact]
    public void GhostStormHitsARandomEnemyForEachOfItsOwnersExhaustedCards()
    {
        var enemy = Start();
        Host.ApplyPower("Ghost_Storm_Power", 3);
        Host.Hand("BrinovikBlock", "BrinovikBlock");
        Host.Play("BrinovikBlock");
        Host.Play("BrinovikBlock");
        // Two block cards are played and nothing attacks, yet the enemy drops to 24 HP; that
        // damage comes only from Ghost_Storm's hook.
        Assert.Equal(24, enemy.CurrentHp);
    }

    [Theory]
    [InlineData("SlowFeetBaiSema_Power")]
    [InlineData("Spiritual_Form_Power")]
    [InlineData("Tiheera_Power")]
    [InlineData("Wish_Stars_Power")]
    public void PlainPowersCarryTheirAddedAmount(string name)
    {
        Start();
        Host.ApplyPower(name, 1);
        Host.ApplyPower(name, 2);
        // Assert.Single fails if a second instance appears, so applying 1 and then 2 must merge
        // into one power with amount 3.
        Assert.Equal(3, Assert.Single(Host.Player.Creature.Powers).Amount);
    }

    [Fact]
    public void FoxfireConflagrationStacksAsSeparateInstances()
    {
        Start();
        Host.ApplyPower("FoxfireConflagrationPower", 1);
        Host.ApplyPower("FoxfireConflagrationPower", 1);
        // Unlike the plain powers above, two applications must leave two separate
        // FoxfireConflagrationPower objects.
        Assert.Equal(2, Host.Player.Creature.Powers.OfType<FoxfireConflagrationPower>().Count());
    }
}
