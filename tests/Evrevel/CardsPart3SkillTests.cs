using EVREVEL.Scripts.Cards;
using EVREVEL.Scripts.Potions;
using EVREVEL.Scripts.Powers;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Host;

namespace Tests.Evrevel;

public class CardsPart3SkillTests
{
    [Fact]
    public void MlmlbfTurnsManaIntoStrengthAndRecordsIt()
    {
        P3.Fight(5);
        P3.Put(PileType.Hand, "Mlmlbf");
        Host.Play("Mlmlbf");
        Assert.Equal((5, 1, 5, 5), (P3.Me.Amount<StrengthPower>(), P3.Me.Amount<Mlmlbfbnl>(), P3.Me.GetPower<Mlmlbfbnl>()!.TotalStrength, P3.Mana));
    }

    [Fact]
    public void MlmllbDropsBlockForMlmllbnl()
    {
        P3.Fight(0);
        P3.Block(P3.Me, 10);
        P3.Put(PileType.Hand, "Mlmllb");
        Host.Play("Mlmllb");
        Assert.Equal((0, 1, "Mlmllb"), (P3.Me.Block, P3.Me.Amount<Mlmllbnl>(), P3.Pile(PileType.Exhaust)));
    }

    [Fact]
    public void MlpzBlocksTheTargetsIntendedAttack()
    {
        P3.Fight(2);
        Host.ApplyPower("StrengthPower", 2, 1);
        P3.Put(PileType.Hand, "Mlpz");
        Host.Play("Mlpz", 1);
        Assert.Equal((8, 0), (P3.Me.Block, P3.Mana));
    }

    [Fact]
    public void MlqygrAutoPlaysTheMltxAttacksOfTheDiscardPile()
    {
        P3.Fight(5);
        P3.Put(PileType.Discard, "Mlsj", "Mldj");
        P3.Put(PileType.Hand, "Mlqygr");
        Host.Play("Mlqygr");
        Assert.Equal((12, 0, 0), (P3.Enemy().CurrentHp, P3.Me.Amount<Mlxhtz>(), P3.Mana));
        Assert.Equal("Mldj Mlsj Mlqygr", P3.Pile(PileType.Discard));
    }

    [Fact]
    public void MlsjtzGivesMlewhhOnlyToEvrevel()
    {
        P3.Fight(7);
        CardCmd.Upgrade(P3.Put(PileType.Hand, "Mlsjtz")[0]);
        Host.Play("Mlsjtz");
        Assert.Equal((3, 0, "Mlsjtz+"), (P3.Me.Amount<Mlewhh>(), P3.Mana, P3.Pile(PileType.Exhaust)));
        Host.StartRun("Ironclad");
        Host.Fight("Nibbit");
        Host.Hand("Mlsjtz");
        Assert.True(Host.Play("Mlsjtz").HasFlag(UnplayableReason.NotPlayable));
    }

    [Fact]
    public void MlsmgtGivesManaPerTenthLostAndHealsAtThirtyPercent()
    {
        P3.Fight(0);
        Host.SetHp(20);
        P3.Put(PileType.Hand, "Mlsmgt");
        Host.Play("Mlsmgt");
        Assert.Equal((7, 27), (P3.Mana, P3.Me.CurrentHp));
    }

    [Fact]
    public void MlsqjcTurnsTheTargetsBlockIntoMlmdAndAddsVulnerable()
    {
        P3.Fight(0);
        P3.Block(P3.Enemy(), 12);
        P3.Put(PileType.Hand, "Mlsqjc");
        Host.Play("Mlsqjc", 1);
        Assert.Equal((0, 12, 2), (P3.Enemy().Block, P3.Enemy().Amount<Mlmd>(), P3.Enemy().Amount<VulnerablePower>()));
    }

    [Fact]
    public void MlxqjhDrainsMoreWithMlmd()
    {
        P3.Fight(0);
        Host.SetHp(50);
        Host.ApplyPower("Mlmd", 5, 1);
        P3.Put(PileType.Hand, "Mlxqjh");
        Host.Play("Mlxqjh", 1);
        Assert.Equal((15, 0, 65), (P3.Enemy().CurrentHp, P3.Enemy().Amount<Mlmd>(), P3.Me.CurrentHp));
    }

    [Fact]
    public void MlycLowersManaCostsAndIsBlockedByMlcfInHand()
    {
        P3.Fight(1);
        P3.Put(PileType.Hand, "Mlyc", "Mlsj", "Mlcs01");
        Assert.Equal(UnplayableReason.NotPlayable, Host.Play("Mlyc"));
        CardPileCmd.RemoveFromCombat(Host.Player.PlayerCombatState!.Hand.Cards.Last()).Wait();
        Host.Play("Mlyc");
        Assert.Equal(UnplayableReason.None, Host.Play("Mlsj", 1));
        Assert.Equal((1, 0), (P3.Me.Amount<Mlxhtz>(), P3.Mana));
    }

    [Fact]
    public void MlydAppliesMlyqMlmdPerMlcfCard()
    {
        P3.Fight(0, "Nibbit", "Nibbit");
        Host.ApplyPower("Mlyq", 4);
        P3.Put(PileType.Hand, "Mlyd", "Mlcs01");
        P3.Put(PileType.Draw, "Mlcs01");
        Host.Play("Mlyd");
        Assert.Equal((8, 8), (P3.Enemy(1).Amount<Mlmd>(), P3.Enemy(2).Amount<Mlmd>()));
    }

    [Fact]
    public void MlyjgyWeakensEveryEnemyAndPaysGoldPerEnemy()
    {
        var player = P3.Fight(0, "Nibbit", "Nibbit", "Nibbit");
        P3.Put(PileType.Hand, "Mlyjgy");
        Host.Play("Mlyjgy");
        Assert.All(Host.Combat.Enemies, e => Assert.Equal((2, 4), (e.Amount<WeakPower>(), e.Amount<Mlmd>())));
        Assert.Equal(45, player.Gold);
    }

    [Fact]
    public void MlyszdExhaustsMlcfCardsForMlyqAndAPotion()
    {
        var player = P3.Fight(0);
        P3.Put(PileType.Hand, "Mlyszd", "Mlcs01");
        P3.Put(PileType.Discard, "Mlcs01");
        Host.Play("Mlyszd");
        Assert.Equal((3, 2), (P3.Me.Amount<Mlyq>(), Host.Player.PlayerCombatState!.ExhaustPile.Cards.Count(c => c is Mlcs01)));
        Assert.IsType<Mlmy>(Assert.Single(player.Potions));
    }

    [Fact]
    public void MlywbfGivesEnergyMlyqAndAYqtxCardFromTheDrawPile()
    {
        P3.Fight(0);
        P3.Put(PileType.Draw, "Mlxj");
        P3.Put(PileType.Hand, "Mlywbf");
        Host.Choose(1);
        Host.Play("Mlywbf");
        Assert.Equal((6, 5, "Mlxj"), (Host.Player.PlayerCombatState!.Energy, P3.Me.Amount<Mlyq>(), P3.Pile(PileType.Hand)));
    }

    [Fact]
    public void MlzbacRaisesMlyqToSixAndLowersMlmmtzToFifty()
    {
        P3.Fight(0);
        Host.ApplyPower("Mlyq", 5);
        Host.ApplyPower("Mlmmtz", 70);
        P3.Put(PileType.Hand, "Mlzbac");
        Host.Play("Mlzbac");
        Assert.Equal((6, 50), (P3.Me.Amount<Mlyq>(), P3.Me.Amount<Mlmmtz>()));
    }

    [Fact]
    public void MlnsRemovesMlyqFirstAndGivesTheRestAsMana()
    {
        P3.Fight(0);
        Host.ApplyPower("Mlyq", 3);
        P3.Put(PileType.Hand, "Mlns");
        Host.Play("Mlns");
        Assert.Equal((0, 1), (P3.Me.Amount<Mlyq>(), P3.Mana));
    }
}
