/*
 * Each test plays one Tarot card in a fresh Brinovik fight through PlayTarot, which also asserts
 * that the card left every pile. It then checks HP, pile counts, energy or powers. Theory tests
 * share one body across cards whose setups differ only by name, pile or pick. Host.Choose is set
 * before PlayTarot so the card's selection uses that index. Calm() runs before EndTurn wherever
 * the turn-end exhaust count must come only from the held Tarot card.
 */
using Brinovik.BrinovikCode.Cards.Status;
using Brinovik.BrinovikCode.Cards.Token;
using Brinovik.BrinovikCode.Cards.Uncommon;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Host;
using static Tests.CardsB;

namespace Tests;

/// <summary>Tarot cards come from Tarot_Cards, Revival, Divination (and the Tarot_Card_Deck relic); here each is put in hand and played.</summary>
public class CardsTarotTests
{
    /// <summary>Puts the Tarot card in hand and plays it; like every VirtualImage card it then leaves the fight.</summary>
    private static void PlayTarot(string name, int? target = null)
    {
        var card = Host.Hand(name)[0];
        Host.Play(card, target);
        Assert.True(Gone(card));
    }

    [Fact]
    public void ChariotHitsAndDraws()
    {
        var enemy = Fight()[0];
        PlayTarot("Chariot", 1);
        // 30 to 23 is 7 damage, and the hand holds the 5 dealt cards plus one drawn.
        Assert.Equal((23, 6), (enemy.CurrentHp, S.Hand.Cards.Count));
    }

    [Fact]
    public void DeathExhaustsThreeDrawCards()
    {
        Fight();
        PlayTarot("Death");
        // Three of the five draw cards are exhausted, leaving 2.
        Assert.Equal((2, 3), (S.DrawPile.Cards.Count, S.ExhaustPile.Cards.Count));
    }

    [Fact]
    public void DevilExhaustsTheHand()
    {
        Fight();
        PlayTarot("Devil");
        // All 5 dealt cards are exhausted.
        Assert.Equal((0, 5), (S.Hand.Cards.Count, S.ExhaustPile.Cards.Count));
    }

    [Theory]
    [InlineData("Death", PileType.Draw)]
    [InlineData("Devil", PileType.Draw)]
    [InlineData("Tower", PileType.Hand)]
    public void HeldAtTheEndOfTheTurnExhaustsOneCard(string name, PileType from)
    {
        Fight();
        // The watched pile leaves out the Tarot card itself, so the assert shows which pile the
        // turn-end exhaust came from.
        var pile = S.GetPile(from).Cards.Where(c => c.GetType().Name != name).ToList();
        Host.Hand(name);
        Calm();
        Host.EndTurn();
        // Exactly one card from that pile is exhausted, and nothing else is.
        Assert.Single(pile, c => c.Pile == S.ExhaustPile);
        Assert.Single(S.ExhaustPile.Cards);
    }

    [Fact]
    public void EmperorHitsForEachExhaustedCard()
    {
        var enemy = Fight()[0];
        Put(PileType.Exhaust, "Dew_Exorcism", "Dew_Exorcism", "Dew_Exorcism", "Dew_Exorcism");
        PlayTarot("Emperor", 1);
        // With four exhausted cards, 30 to 26 is 4 damage.
        Assert.Equal(26, enemy.CurrentHp);
    }

    [Fact]
    public void EmpressExhaustsStatusCardsButNotCurses()
    {
        Fight();
        Put(PileType.Draw, "Tingle", "Estrus", "Tingle");
        PlayTarot("Empress");
        Assert.Equal((2, 1), (S.ExhaustPile.Count<Tingle>(), S.DrawPile.Count<Estrus>()));
    }

    [Theory]
    [InlineData("Fool", 3, 3, 5)]
    [InlineData("Fortune", 1, 3, 3)]
    public void FoolAndFortuneReturnExhaustedCardsThenExhaustDrawCards(string name, int exhausted, int exhaustAfter, int drawAfter)
    {
        Fight();
        // Fool returns 3, making draw 8, then exhausts 3, leaving 5. Fortune returns 1, making
        // draw 6, then exhausts 3, leaving 3.
        Put(PileType.Exhaust, Enumerable.Repeat("Dew_Exorcism", exhausted).ToArray());
        PlayTarot(name);
        Assert.Equal((exhaustAfter, drawAfter), (S.ExhaustPile.Cards.Count, S.DrawPile.Cards.Count));
    }

    [Fact]
    public void HangedManReturnsTheExhaustPileAndAddsAsManyRestraints()
    {
        Fight();
        Put(PileType.Exhaust, "Dew_Exorcism", "Dew_Exorcism", "Dew_Exorcism", "Dew_Exorcism");
        PlayTarot("Hanged_Man");
        // Four cards return, making draw 5 + 4 = 9, and four Restraint go to the discard pile.
        Assert.Equal((9, 4, 0), (S.DrawPile.Cards.Count, S.DiscardPile.Count<Restraint>(), S.ExhaustPile.Cards.Count));
    }

    [Fact]
    public void HermitGivesIntangibleThatHoldsThroughTheEnemyTurn()
    {
        Fight();
        PlayTarot("Hermit");
        Assert.Equal(1, Host.Player.Creature.Power("IntangiblePower"));
        // There is no Calm here, so Nibbit's attack runs and the relic's counter can be read.
        Host.EndTurn();
        // Nibbit's 6 counts as 1 toward Lust_God's 5 per exhausted card.
        Assert.Equal((0, 1, 0), (S.ExhaustPile.Cards.Count, Host.Player.Relics[0].DisplayAmount, Host.Player.Creature.Power("IntangiblePower")));
    }

    [Fact]
    public void HierophantReturnsFiveExhaustedCards()
    {
        Fight();
        Put(PileType.Exhaust, Enumerable.Repeat("Dew_Exorcism", 7).ToArray());
        PlayTarot("Hierophant");
        // Seven cards are exhausted and five return: 2 are left, and draw becomes 5 + 5 = 10.
        Assert.Equal((2, 10), (S.ExhaustPile.Cards.Count, S.DrawPile.Cards.Count));
    }

    [Fact]
    public void JudgementStunsTheEnemySoItSkipsItsMove()
    {
        var enemy = Fight()[0];
        PlayTarot("Judgement", 1);
        Assert.True(enemy.IsStunned);
        // The stunned enemy makes no move, so Lust_God exhausts nothing at turn end.
        Host.EndTurn();
        Assert.Empty(S.ExhaustPile.Cards);
        Assert.False(enemy.IsStunned);
    }

    [Fact]
    public void JusticeHitsOncePerStatusCard()
    {
        var enemy = Fight()[0];
        Put(PileType.Draw, "Tingle", "Tingle", "Tingle", "Tingle");
        PlayTarot("Justice", 1);
        // Four Tingle give four hits: 30 to 18 is 12 damage, 3 per hit.
        Assert.Equal(18, enemy.CurrentHp);
    }

    [Fact]
    public void LoversExhaustsADrawCardThenTakesTheChosenExhaustedCard()
    {
        Fight();
        // It is the only exhausted card, so choice 0 picks it.
        var dew = Put(PileType.Exhaust, "Dew_Exorcism")[0];
        Host.Choose(0);
        PlayTarot("Lovers");
        Assert.Same(S.Hand, dew.Pile);
        // One draw card is exhausted, taking draw from 5 to 4.
        Assert.Equal((1, 4), (S.ExhaustPile.Cards.Count, S.DrawPile.Cards.Count));
    }

    [Theory]
    [InlineData("Magician", PileType.Draw, 0, PileType.Hand)]
    [InlineData("Priestess", PileType.Exhaust, 1, PileType.Hand)]
    [InlineData("Moon", PileType.Hand, 5, PileType.Exhaust)]
    public void ChoosingTarotsMoveTheChosenCard(string name, PileType from, int pick, PileType to)
    {
        Fight();
        // For Exhaust, the Dew_Exorcism sits between two Boroporarapass, so pick 1 selects it. For
        // Draw it is on top (pick 0), and for Hand it sits after the 5 dealt cards (pick 5).
        if (from == PileType.Exhaust) Put(from, "Boroporarapass");
        var dew = Put(from, "Dew_Exorcism")[0];
        if (from == PileType.Exhaust) Put(from, "Boroporarapass");
        Host.Choose(pick);
        PlayTarot(name);
        Assert.Same(S.GetPile(to), dew.Pile);
    }

    [Fact]
    public void StarExhaustsEveryOtherCardAndHitsThreePerCard()
    {
        var enemy = Fight("Nibbit", "Nibbit")[0];
        PlayTarot("Star", 1);
        Assert.True(enemy.IsDead);
        // Nothing is left outside the exhaust pile, which holds the 5 dealt and 5 draw cards.
        Assert.Equal((0, 10), (S.DrawPile.Cards.Count + S.Hand.Cards.Count + S.DiscardPile.Cards.Count, S.ExhaustPile.Cards.Count));
    }

    [Fact]
    public void StrengthHits()
    {
        var enemy = Fight()[0];
        PlayTarot("Strength", 1);
        // 30 to 8 is 22 damage.
        Assert.Equal(8, enemy.CurrentHp);
    }

    [Fact]
    public void SunPutsTheExhaustPileOnTopOfTheDrawPile()
    {
        Fight();
        Put(PileType.Exhaust, "Dew_Exorcism", "Dew_Exorcism", "Dew_Exorcism");
        PlayTarot("Sun");
        // Take(3) reads the top three cards of the draw pile.
        Assert.All(S.DrawPile.Cards.Take(3), c => Assert.IsType<Dew_Exorcism>(c));
        Assert.Empty(S.ExhaustPile.Cards);
    }

    [Fact]
    public void TemperanceGivesTenEnergy()
    {
        Fight();
        PlayTarot("Temperance");
        // 13 is the starting 3 plus 10.
        Assert.Equal(13, S.Energy);
    }

    [Fact]
    public void TowerExhaustsFiveDrawCards()
    {
        Fight();
        PlayTarot("Tower");
        // All 5 draw cards are exhausted.
        Assert.Equal((0, 5), (S.DrawPile.Cards.Count, S.ExhaustPile.Cards.Count));
    }

    [Fact]
    public void WorldGathersThePilesIntoTheDrawPileExhaustingCursesAndDrawsFive()
    {
        Fight();
        Put(PileType.Exhaust, "Dew_Exorcism");
        var estrus = Put(PileType.Discard, "Estrus")[0];
        PlayTarot("World");
        // The 12 other cards are gathered and the Estrus is exhausted. Drawing five leaves 6 in
        // draw.
        Assert.Equal((5, 6, 0), (S.Hand.Cards.Count, S.DrawPile.Cards.Count, S.DiscardPile.Cards.Count));
        Assert.Same(estrus, Assert.Single(S.ExhaustPile.Cards));
    }
}
