/*
 * Checks the Evrevel curse cards in runs and fights built through the Host and EmptyHand helpers.
 * It covers event curses that leave the deck after a set number of fights, and the Mlyq and Weak
 * the curses give when held at turn end. It also covers Mlsqsj03 ending the turn when played,
 * which cards cannot be played, the KnowledgeDemon choice cards and the hand outline colours. Each
 * test starts its own run or fight.
 */
using EVREVEL.Scripts.Cards;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Relics;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Monsters.KnowledgeDemon;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Host;

namespace Tests.Evrevel;

public class MlCurseCardsTests
{
    [Theory]
    [InlineData("Mlsqsj01", 5)]
    [InlineData("Mlsqsj02", 3)]
    public void EventCurseLeavesTheDeckAfterItsFights(string name, int fights)
    {
        var player = Host.StartRun("EvrevelCharacter");
        var curse = player.RunState.CreateCard(Host.Model<CardModel>(name), player);
        CardPileCmd.Add(curse, PileType.Deck).Wait();
        // Each pass checks that the curse is still in the deck, then kills the Nibbit with 30
        // damage to enemy 1. After the last fight (5 for Mlsqsj01, 3 for Mlsqsj02) the curse must
        // be gone.
        for (var i = 1; i <= fights; i++)
        {
            Assert.Contains(curse, player.Deck.Cards);
            Host.Fight("Nibbit");
            Host.Damage(30, 1);
        }
        Assert.DoesNotContain(curse, player.Deck.Cards);
    }

    [Fact]
    public void Mlsqsj01HeldAtTurnEndGivesWeakAndTwoMlyq()
    {
        EmptyHand.Fight(0);
        EmptyHand.Put(PileType.Hand, "Mlsqsj01");
        Host.EndTurn();
        Assert.True(EmptyHand.Me.HasPower<WeakPower>());
        Assert.Equal(2, EmptyHand.Me.Amount<Mlyq>());
    }

    [Fact]
    public void Mlsqsj02HeldAtTurnEndGivesTwoMlyqPerCardPlayed()
    {
        EmptyHand.Fight(0);
        EmptyHand.Put(PileType.Hand, "Mlsqsj02", "Mlmlbf", "Mlmlbf", "Mlmlbf");
        // Three plays of Mlmlbf at 2 Mlyq each give the 6 asserted after the turn ends.
        foreach (var _ in Enumerable.Range(0, 3)) Host.Play("Mlmlbf");
        Host.EndTurn();
        Assert.Equal(6, EmptyHand.Me.Amount<Mlyq>());
    }

    [Fact]
    public void Mlsqsj03PlayedEndsTheTurnAndHeldGivesTenMlyq()
    {
        EmptyHand.Fight(0);
        // Two copies are put in hand, so one is played while the other is still held when the turn
        // ends; the tuple expects turn 2 and 10 Mlyq.
        EmptyHand.Put(PileType.Hand, "Mlsqsj03", "Mlsqsj03");
        Host.Play("Mlsqsj03");
        Assert.Equal((2, 10), (Host.Player.PlayerCombatState!.TurnNumber, EmptyHand.Me.Amount<Mlyq>()));
    }

    [Theory]
    [InlineData("Mlnlp")]
    [InlineData("Mlqpd")]
    [InlineData("Mlspd")]
    [InlineData("Mlxhpd")]
    [InlineData("Mlsqsj01")]
    [InlineData("Mlwb05")]
    public void PlaceholderAndChoiceCardsCannotBePlayed(string name)
    {
        EmptyHand.Fight(0);
        EmptyHand.Put(PileType.Hand, name);
        Assert.True(Host.Play(name).HasFlag(UnplayableReason.Unplayable));
    }

    [Fact]
    public void KnowledgeDemonsChoiceRunsTheChosenCard()
    {
        // Finds the index of a card type among the IChoosable cards of ModelDb.AllCards, in that
        // list's order, because Host.Choose takes an index.
        int Pick<T>() => ModelDb.AllCards.Where(c => c is IChoosable).ToList().FindIndex(c => c is T);
        var player = EmptyHand.Fight(0, "KnowledgeDemon");
        // Each of the three rounds starts a new KnowledgeDemon fight, picks one choice card and
        // ends the turn, so the chosen card's effect has run before the checks.
        Host.Choose(Pick<Mlwb05>());
        Host.EndTurn();
        Assert.InRange(player.Gold, 80, 110);

        player = EmptyHand.Fight(0, "KnowledgeDemon");
        Host.Choose(Pick<Mlwb06>());
        Host.EndTurn();
        Assert.Equal(1, player.GetRelic<Mlsgsj>()!.EVREVEL_AttackBonus);

        player = EmptyHand.Fight(0, "KnowledgeDemon");
        Host.Choose(Pick<Mlwb07>());
        Host.EndTurn();
        Assert.Single(player.Potions);
        Assert.Contains(player.PlayerCombatState!.Hand.Cards, c => c is Mlcsyq2);
    }

    [Fact]
    public void HandOutlinesFollowEnemyBlockAndOwnerHp()
    {
        EmptyHand.Fight(0);
        EmptyHand.Put(PileType.Hand, "Mlsj", "Mlsmgt");
        Assert.Contains("outlined: Mlsj (#ff0000)\n", Host.Describe());
        EmptyHand.Block(EmptyHand.Enemy(), 5);
        // With 5 block on the enemy, the red Mlsj outline is gone. Mlsmgt is outlined green at 21
        // HP, and no card is outlined at 22, so 21 is the highest HP that still outlines it.
        Host.SetHp(21);
        Assert.Contains("outlined: Mlsmgt (#00ff00)\n", Host.Describe());
        Host.SetHp(22);
        Assert.DoesNotContain("outlined", Host.Describe());
    }
}
