using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Relics;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Host;

namespace Tests.Evrevel;

public class CardsPart3PowerTests
{
    [Theory]
    [InlineData("Mlnqlx", "Mlnqlxnl", 1)]
    [InlineData("Mlxgjs", "Mlwxjynl", 2)]
    [InlineData("Mlxhls", "Mlxhlspower", 3)]
    [InlineData("Mlmp", "Mlmpcn", 1)]
    public void CardAppliesItsPower(string card, string power, int amount)
    {
        P3.Fight(0);
        P3.Put(PileType.Hand, card);
        Host.Play(card);
        Assert.Equal(amount, P3.Me.Powers.Where(p => p.GetType().Name == power).Sum(p => p.Amount));
    }

    [Fact]
    public void MlyqzbDropsBlockForMlmllbnlAndMlyqfj()
    {
        P3.Fight(0);
        P3.Block(P3.Me, 8);
        P3.Put(PileType.Hand, "Mlyqzb");
        Host.Play("Mlyqzb");
        Assert.Equal((0, 1, 1), (P3.Me.Block, P3.Me.Amount<Mlmllbnl>(), P3.Me.Amount<Mlyqfj>()));
    }

    [Fact]
    public void MlywcsSwapsTheStanceRelicAndLeavesTheFightWhenHeld()
    {
        var player = P3.Fight(4);
        P3.Put(PileType.Hand, "Mlywcs", "Mlywcs");
        Host.Play("Mlywcs");
        Assert.IsType<Mfsnfzfy>(player.Relics[0]);
        Host.EndTurn();
        Assert.DoesNotContain("Mlywcs", P3.Pile(PileType.Exhaust) + P3.Pile(PileType.Discard));
    }
}
