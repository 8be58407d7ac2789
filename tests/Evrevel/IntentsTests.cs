/*
 * Checks the intents a foe shows after Mlhb or the Mlmdmg potion forces its next move. Each intent
 * is read both from the Host.Describe text and from the move's intent objects. Me and Foe resolve
 * to the host player's creature and the first enemy.
 */
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.MonsterMoves.Intents;
using MegaCrit.Sts2.Host;

namespace Tests.Evrevel;

/// <summary>The EVREVEL intents a foe shows after Mlhb or the Mlmdmg potion forced its next move.</summary>
public class IntentsTests
{
    private static Creature Me => Host.Player.Creature;
    private static Creature Foe => Host.Combat.Enemies[0];

    [Theory]
    [InlineData(1, "MLHB_ATTACK_TYPE0(MLGJXX 2x5, MLZZ)", 10)]
    [InlineData(2, "MLHB_ATTACK_TYPE1(MLGJXB 2x2, MLZZ)", 4)]
    public void MlhbUnpaidLeavesAnAttackIntentOfDamageTimesHitsWithTheMlzzDebuff(int seed, string intent, int total)
    {
        // The seed decides which of the two Mlhb attack types is rolled.
        Host.StartRun("EvrevelCharacter", seed);
        Host.Fight("Nibbit");
        // The foe's Strength 2 is in the shown damage: 2x5 totals 10 and 2x2 totals 4.
        Host.ApplyPower("StrengthPower", 2, 1);
        Host.Hand("Mlhb");
        Host.Play("Mlhb", 1);
        Assert.Contains($"intent {intent}\n", Host.Describe());
        var intents = Foe.Monster!.NextMove!.Intents;
        // The first intent is an attack whose total is damage times hits; the second plays the
        // debuff animation.
        Assert.Equal((total, "debuff"), (((AttackIntent)intents[0]).GetTotalDamage([Me], Foe), intents[1].GetAnimation([Me], Foe)));
    }

    [Fact]
    public void MlmdmgShowsItsTwoStatusCardsButCannotReplaceAMoveThatMustBePerformedFirst()
    {
        Host.StartRun("EvrevelCharacter");
        Host.Fight("Nibbit");
        Host.UsePotion("Mlmdmg", 1);
        Assert.Contains("intent MLMDMG_ATTACK(MLMDMG 2)\n", Host.Describe());
        Host.EndTurn();
        Host.Hand("Mlhb");
        Host.Play("Mlhb", 1);
        // The potion still reports use, but the Mlhb move stays as the next move.
        Assert.True(Host.UsePotion("Mlmdmg", 1));
        Assert.StartsWith("MLHB_ATTACK_TYPE", Foe.Monster!.NextMove!.Id);
    }
}
