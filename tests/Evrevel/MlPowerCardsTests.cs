/*
 * Plays single Evrevel power cards from an emptied hand and checks the powers, block and relic
 * swap they leave on the player.
 */
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Relics;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Host;

namespace Tests.Evrevel;

public class MlPowerCardsTests
{
    [Theory]
    [InlineData("Mlnqlx", "Mlnqlxnl", 1)]
    [InlineData("Mlxgjs", "Mlwxjynl", 2)]
    [InlineData("Mlxhls", "Mlxhlspower", 3)]
    [InlineData("Mlmp", "Mlmpcn", 1)]
    public void CardAppliesItsPower(string card, string power, int amount)
    {
        EmptyHand.Fight(0);
        EmptyHand.Put(PileType.Hand, card);
        Host.Play(card);
        // Powers are matched by runtime type name and their amounts summed over all matching
        // instances.
        Assert.Equal(amount, EmptyHand.Me.Powers.Where(p => p.GetType().Name == power).Sum(p => p.Amount));
    }

    [Fact]
    public void MlyqzbDropsBlockForMlmllbnlAndMlyqfj()
    {
        EmptyHand.Fight(0);
        EmptyHand.Block(EmptyHand.Me, 8);
        EmptyHand.Put(PileType.Hand, "Mlyqzb");
        Host.Play("Mlyqzb");
        Assert.Equal((0, 1, 1), (EmptyHand.Me.Block, EmptyHand.Me.Amount<Mlmllbnl>(), EmptyHand.Me.Amount<Mlyqfj>()));
    }

    [Fact]
    public void MlywcsSwapsTheStanceRelicAndLeavesTheFightWhenHeld()
    {
        var player = EmptyHand.Fight(4);
        EmptyHand.Put(PileType.Hand, "Mlywcs", "Mlywcs");
        Host.Play("Mlywcs");
        Assert.IsType<Mfsnfzfy>(player.Relics[0]);
        Host.EndTurn();
        // The two pile strings are joined so one check covers both: the Mlywcs still held at turn
        // end must be in neither the exhaust nor the discard pile.
        Assert.DoesNotContain("Mlywcs", EmptyHand.Pile(PileType.Exhaust) + EmptyHand.Pile(PileType.Discard));
    }
}
