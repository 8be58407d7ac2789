using EVREVEL.Scripts;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Relics;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Host;

namespace Tests.Evrevel;

public class CardsPart3AttackTests
{
    [Fact]
    public void MlmlfdExhaustsTheDecksMltxCardsAndHitsOncePlusOncePerCard()
    {
        var player = P3.Fight(2);
        P3.Put(PileType.Hand, "Mlmlfd");
        Host.Play("Mlmlfd", 1);
        Assert.Equal((9, 9, 0), (P3.Enemy().CurrentHp, player.Deck.Cards.Count, P3.Mana));
        Assert.Equal("Mllz Mldcjb", P3.Pile(PileType.Exhaust));
    }

    [Fact]
    public void MlmpfsStripsBuffsAndBlockThenHitsFivePlusManaTimesAndHurtsItsHolderAtTurnEnd()
    {
        P3.Fight(4);
        Host.ApplyPower("StrengthPower", 5, 1);
        P3.Block(P3.Enemy(), 10);
        Host.ApplyPower("StrengthPower", -32);
        P3.Put(PileType.Hand, "Mlmpfs", "Mlmpfs");
        Host.Play("Mlmpfs");
        Assert.Equal((21, 0, 0, 0), (P3.Enemy().CurrentHp, P3.Enemy().Block, P3.Enemy().Amount<StrengthPower>(), P3.Mana));
        Host.EndTurn();
        Assert.True(P3.Me.IsDead);
    }

    [Fact]
    public void MlqzzqDealsThreeTimesMlyqAndAKillGivesTenPercentOfTheTargetsMaxHp()
    {
        P3.Fight(0);
        Host.ApplyPower("Mlyq", 10);
        P3.Put(PileType.Hand, "Mlqzzq");
        Host.Play("Mlqzzq", 1);
        Assert.Equal((73, 73, true), (P3.Me.MaxHp, P3.Me.CurrentHp, CombatManager.Instance.LastOutcome));
    }

    [Fact]
    public void MlrhfdDoublesWithTenManaLeftAndLowersStrengthByTheMlgwrhAdded()
    {
        P3.Fight(12);
        P3.Put(PileType.Hand, "Mlrhfd");
        Host.Play("Mlrhfd", 1);
        Assert.Equal((20, 10, -10, 10), (P3.Enemy().CurrentHp, P3.Enemy().Amount<Mlgwrh>(), P3.Enemy().Amount<StrengthPower>(), P3.Mana));
    }

    [Fact]
    public void MlsxReachingSixMlsxnlRupturesFiveCards()
    {
        P3.Fight(0);
        Host.ApplyPower("Mlsxnl", 4, 1);
        var maxHp = P3.Enemy().MaxHp;
        P3.Put(PileType.Hand, "Mlsx");
        Host.Play("Mlsx", 1);
        Assert.Equal(6, P3.Enemy().Amount<Mlsxnl>());
        Assert.True(P3.Enemy().MaxHp < maxHp);
        Assert.Equal(5, Host.Player.PlayerCombatState!.ExhaustPile.Cards.Count(c => c is not EVREVEL.Scripts.Cards.Mlsx));
    }

    [Fact]
    public void MltsydDealsThreeQuartersOfCurrentHpToEachEnemy()
    {
        P3.Fight(0, "Nibbit", "Nibbit");
        Host.SetHp(20);
        P3.Put(PileType.Hand, "Mltsyd");
        Host.Play("Mltsyd");
        Assert.Equal((15, 15), (P3.Enemy(1).CurrentHp, P3.Enemy(2).CurrentHp));
    }

    [Fact]
    public void MlwqdjConsumesUpToFourMlyqForFourDamageEach()
    {
        P3.Fight(0);
        Host.ApplyPower("Mlyq", 5);
        P3.Put(PileType.Hand, "Mlwqdj");
        Host.Play("Mlwqdj", 1);
        Assert.Equal((2, 1), (P3.Enemy().CurrentHp, P3.Me.Amount<Mlyq>()));
    }

    [Fact]
    public void MlwxmqLowersMaxManaAndScalesWithTheManaBeforePaying()
    {
        var player = P3.Fight(10);
        P3.Put(PileType.Hand, "Mlwxmq");
        Host.Play("Mlwxmq");
        Assert.Equal((18, 9, 9), (P3.Enemy().CurrentHp, P3.Mana, player.GetRelic<Mlyw>()!.MaxMana));
    }

    [Fact]
    public void MlwxzDoublesTheMllxnlOfASurvivingTarget()
    {
        P3.Fight(0);
        Host.ApplyPower("Mllxnl", 4, 1);
        P3.Put(PileType.Hand, "Mlwxz");
        Host.Play("Mlwxz", 1);
        Assert.Equal((21, 8), (P3.Enemy().CurrentHp, P3.Enemy().Amount<Mllxnl>()));
    }

    [Fact]
    public void MlxjHitsTwiceAMlmdTargetForTwiceMlyqWithWeakEachHit()
    {
        P3.Fight(0);
        Host.ApplyPower("Mlyq", 5);
        Host.ApplyPower("Mlmd", 3, 1);
        P3.Put(PileType.Hand, "Mlxj");
        Host.Play("Mlxj", 1);
        Assert.Equal((10, 2), (P3.Enemy().CurrentHp, P3.Enemy().Amount<WeakPower>()));
    }

    [Fact]
    public void MlxzdjDealsTheTargetsIntendedAttack()
    {
        P3.Fight(2);
        Host.ApplyPower("StrengthPower", 2, 1);
        P3.Put(PileType.Hand, "Mlxzdj");
        Host.Play("Mlxzdj", 1);
        Assert.Equal((22, 0), (P3.Enemy().CurrentHp, P3.Mana));
    }

    [Fact]
    public void MlmlsxHitsAndShufflesTwoCszzIntoTheDrawPile()
    {
        P3.Fight(2);
        var draw = Host.Player.PlayerCombatState!.DrawPile.Cards.Count;
        P3.Put(PileType.Hand, "Mlmlsx");
        Host.Play("Mlmlsx", 1);
        Assert.Equal((21, draw + 2), (P3.Enemy().CurrentHp, Host.Player.PlayerCombatState.DrawPile.Cards.Count));
        Assert.Equal(2, Host.Player.PlayerCombatState.DrawPile.Cards.Count(c => c is EVREVEL.Scripts.Cards.Cszz));
    }

    [Fact]
    public void MlpgDoublesOnATargetAtHalfHp()
    {
        P3.Fight(6, "Nibbit", "Nibbit");
        Host.Damage(15, 2);
        PlayerCmd.GainEnergy(1, Host.Player).Wait();
        P3.Put(PileType.Hand, "Mlpg", "Mlpg");
        Host.Play("Mlpg", 1);
        var second = P3.Enemy(2);
        Host.Play("Mlpg", 2);
        Assert.Equal((6, true), (P3.Enemy(1).CurrentHp, second.IsDead));
    }

    [Fact]
    public void MlsjDealsMoreWithoutBlockAndGoesAroundBlock()
    {
        P3.Fight(4, "Nibbit", "Nibbit");
        P3.Block(P3.Enemy(2), 10);
        P3.Put(PileType.Hand, "Mlsj", "Mlsj");
        Host.Play("Mlsj", 1);
        Host.Play("Mlsj", 2);
        Assert.Equal((12, 18, 10), (P3.Enemy(1).CurrentHp, P3.Enemy(2).CurrentHp, P3.Enemy(2).Block));
    }
}
