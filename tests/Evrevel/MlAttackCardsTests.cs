/*
 * Tests the EVREVEL attack cards on the stripped fight from EmptyHand. Each test sets mana, adds
 * powers or block, puts the card in hand and plays it at an enemy index. It then compares enemy
 * hp, powers, mana and piles. Because EmptyHand removes the player's powers and hand, the numbers
 * come only from what each test sets up, with each Nibbit starting at 30 hp.
 */
using EVREVEL.Scripts;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Relics;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Host;

namespace Tests.Evrevel;

public class MlAttackCardsTests
{
    [Fact]
    public void MlmlfdExhaustsTheDecksMltxCardsAndHitsOncePlusOncePerCard()
    {
        var player = EmptyHand.Fight(2);
        EmptyHand.Put(PileType.Hand, "Mlmlfd");
        Host.Play("Mlmlfd", 1);
        // Enemy hp falls to 9 and mana to 0.
        Assert.Equal((9, 9, 0), (EmptyHand.Enemy().CurrentHp, player.Deck.Cards.Count, EmptyHand.Mana));
        // Mllz then Mldcjb are exhausted, in that order, and both leave the run deck.
        Assert.Equal("Mllz Mldcjb", EmptyHand.Pile(PileType.Exhaust));
    }

    [Fact]
    public void MlmpfsStripsBuffsAndBlockThenHitsFivePlusManaTimesAndHurtsItsHolderAtTurnEnd()
    {
        EmptyHand.Fight(4);
        // The enemy gets 5 Strength and 10 block for the card to strip. The player's Strength of
        // -32 keeps each hit small.
        Host.ApplyPower("StrengthPower", 5, 1);
        EmptyHand.Block(EmptyHand.Enemy(), 10);
        Host.ApplyPower("StrengthPower", -32);
        EmptyHand.Put(PileType.Hand, "Mlmpfs", "Mlmpfs");
        Host.Play("Mlmpfs");
        // Hp goes from 30 to 21, which matches five plus the 4 mana; block and Strength are
        // stripped to 0.
        Assert.Equal((21, 0, 0, 0), (EmptyHand.Enemy().CurrentHp, EmptyHand.Enemy().Block, EmptyHand.Enemy().Amount<StrengthPower>(), EmptyHand.Mana));
        Host.EndTurn();
        // The second Mlmpfs still in hand hurts the player at turn end, killing them.
        Assert.True(EmptyHand.Me.IsDead);
    }

    [Fact]
    public void MlqzzqDealsThreeTimesMlyqAndAKillGivesTenPercentOfTheTargetsMaxHp()
    {
        EmptyHand.Fight(0);
        Host.ApplyPower("Mlyq", 10);
        EmptyHand.Put(PileType.Hand, "Mlqzzq");
        Host.Play("Mlqzzq", 1);
        // Mlyq 10 gives 30 damage and kills the 30-hp Nibbit. Ten percent of 30 adds 3, so max and
        // current hp rise from 70 to 73, and the fight's LastOutcome is true.
        Assert.Equal((73, 73, true), (EmptyHand.Me.MaxHp, EmptyHand.Me.CurrentHp, CombatManager.Instance.LastOutcome));
    }

    [Fact]
    public void MlrhfdDoublesWithTenManaLeftAndLowersStrengthByTheMlgwrhAdded()
    {
        EmptyHand.Fight(12);
        EmptyHand.Put(PileType.Hand, "Mlrhfd");
        Host.Play("Mlrhfd", 1);
        // Mana goes from 12 to 10, leaving ten, so the hit doubles to 20 (30 to 10 would be 20
        // taken, hp 20 shows 10). The 10 Mlgwrh added is taken off Strength, giving -10.
        Assert.Equal((20, 10, -10, 10), (EmptyHand.Enemy().CurrentHp, EmptyHand.Enemy().Amount<Mlgwrh>(), EmptyHand.Enemy().Amount<StrengthPower>(), EmptyHand.Mana));
    }

    [Fact]
    public void MlsxReachingSixMlsxnlRupturesFiveCards()
    {
        EmptyHand.Fight(0);
        // The card takes Mlsxnl from 4 to 6, which ruptures five other cards into the exhaust pile
        // and lowers max hp.
        Host.ApplyPower("Mlsxnl", 4, 1);
        var maxHp = EmptyHand.Enemy().MaxHp;
        EmptyHand.Put(PileType.Hand, "Mlsx");
        Host.Play("Mlsx", 1);
        Assert.Equal(6, EmptyHand.Enemy().Amount<Mlsxnl>());
        Assert.True(EmptyHand.Enemy().MaxHp < maxHp);
        Assert.Equal(5, Host.Player.PlayerCombatState!.ExhaustPile.Cards.Count(c => c is not EVREVEL.Scripts.Cards.Mlsx));
    }

    [Fact]
    public void MltsydDealsThreeQuartersOfCurrentHpToEachEnemy()
    {
        EmptyHand.Fight(0, "Nibbit", "Nibbit");
        Host.SetHp(20);
        EmptyHand.Put(PileType.Hand, "Mltsyd");
        Host.Play("Mltsyd");
        // Three quarters of the player's 20 hp is 15 to each Nibbit, from 30 to 15.
        Assert.Equal((15, 15), (EmptyHand.Enemy(1).CurrentHp, EmptyHand.Enemy(2).CurrentHp));
    }

    [Fact]
    public void MlwqdjConsumesUpToFourMlyqForFourDamageEach()
    {
        EmptyHand.Fight(0);
        Host.ApplyPower("Mlyq", 5);
        EmptyHand.Put(PileType.Hand, "Mlwqdj");
        Host.Play("Mlwqdj", 1);
        // Four of the five Mlyq are used, leaving 1, and the enemy drops from 30 to 2.
        Assert.Equal((2, 1), (EmptyHand.Enemy().CurrentHp, EmptyHand.Me.Amount<Mlyq>()));
    }

    [Fact]
    public void MlwxmqLowersMaxManaAndScalesWithTheManaBeforePaying()
    {
        var player = EmptyHand.Fight(10);
        EmptyHand.Put(PileType.Hand, "Mlwxmq");
        Host.Play("Mlwxmq");
        // The 10 mana before paying sets the scale. The enemy takes 12 (30 to 18), and paying
        // leaves 9 mana with max mana lowered to 9.
        Assert.Equal((18, 9, 9), (EmptyHand.Enemy().CurrentHp, EmptyHand.Mana, player.GetRelic<Mlyw>()!.MaxMana));
    }

    [Fact]
    public void MlwxzDoublesTheMllxnlOfASurvivingTarget()
    {
        EmptyHand.Fight(0);
        Host.ApplyPower("Mllxnl", 4, 1);
        EmptyHand.Put(PileType.Hand, "Mlwxz");
        Host.Play("Mlwxz", 1);
        // The target survives at 21, and its Mllxnl doubles from 4 to 8.
        Assert.Equal((21, 8), (EmptyHand.Enemy().CurrentHp, EmptyHand.Enemy().Amount<Mllxnl>()));
    }

    [Fact]
    public void MlxjHitsTwiceAMlmdTargetForTwiceMlyqWithWeakEachHit()
    {
        EmptyHand.Fight(0);
        Host.ApplyPower("Mlyq", 5);
        Host.ApplyPower("Mlmd", 3, 1);
        EmptyHand.Put(PileType.Hand, "Mlxj");
        Host.Play("Mlxj", 1);
        // Twice Mlyq 5 is 10 per hit, so two hits take 30 to 10, and one Weak per hit makes 2.
        Assert.Equal((10, 2), (EmptyHand.Enemy().CurrentHp, EmptyHand.Enemy().Amount<WeakPower>()));
    }

    [Fact]
    public void MlxzdjDealsTheTargetsIntendedAttack()
    {
        EmptyHand.Fight(2);
        Host.ApplyPower("StrengthPower", 2, 1);
        EmptyHand.Put(PileType.Hand, "Mlxzdj");
        Host.Play("Mlxzdj", 1);
        // The enemy's Strength 2 raises its intended attack, and the card deals that back: 30 to
        // 22 is 8. The 2 mana is spent.
        Assert.Equal((22, 0), (EmptyHand.Enemy().CurrentHp, EmptyHand.Mana));
    }

    [Fact]
    public void MlmlsxHitsAndShufflesTwoCszzIntoTheDrawPile()
    {
        EmptyHand.Fight(2);
        var draw = Host.Player.PlayerCombatState!.DrawPile.Cards.Count;
        EmptyHand.Put(PileType.Hand, "Mlmlsx");
        Host.Play("Mlmlsx", 1);
        // Enemy 1 goes from 30 to 21, and the draw pile gains exactly two cards, both Cszz.
        Assert.Equal((21, draw + 2), (EmptyHand.Enemy().CurrentHp, Host.Player.PlayerCombatState.DrawPile.Cards.Count));
        Assert.Equal(2, Host.Player.PlayerCombatState.DrawPile.Cards.Count(c => c is EVREVEL.Scripts.Cards.Cszz));
    }

    [Fact]
    public void MlpgDoublesOnATargetAtHalfHp()
    {
        EmptyHand.Fight(6, "Nibbit", "Nibbit");
        // Enemy 2 at 15 is half of 30, so the second Mlpg kills it. The first leaves the full-hp
        // enemy 1 at 6. The extra energy pays for the second play.
        Host.Damage(15, 2);
        PlayerCmd.GainEnergy(1, Host.Player).Wait();
        EmptyHand.Put(PileType.Hand, "Mlpg", "Mlpg");
        Host.Play("Mlpg", 1);
        var second = EmptyHand.Enemy(2);
        Host.Play("Mlpg", 2);
        Assert.Equal((6, true), (EmptyHand.Enemy(1).CurrentHp, second.IsDead));
    }

    [Fact]
    public void MlsjDealsMoreWithoutBlockAndGoesAroundBlock()
    {
        EmptyHand.Fight(4, "Nibbit", "Nibbit");
        EmptyHand.Block(EmptyHand.Enemy(2), 10);
        EmptyHand.Put(PileType.Hand, "Mlsj", "Mlsj");
        Host.Play("Mlsj", 1);
        Host.Play("Mlsj", 2);
        // Enemy 1 without block takes 18 (30 to 12). Enemy 2 takes 12 (30 to 18) while its 10
        // block stays.
        Assert.Equal((12, 18, 10), (EmptyHand.Enemy(1).CurrentHp, EmptyHand.Enemy(2).CurrentHp, EmptyHand.Enemy(2).Block));
    }
}
