using EVREVEL.Scripts;
using EVREVEL.Scripts.Cards;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Powers;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.Unlocks;
using MegaCrit.Sts2.Host;
using STS2RitsuLib.Combat.SecondaryResources;
using STS2RitsuLib.Unlocks;

namespace Tests.Evrevel;

/// <summary>Shortcuts for the part-1 card tests: a fresh EVREVEL run fighting one Nibbit (30 HP).</summary>
internal static class Part1
{
    public static Creature Fight()
    {
        Host.StartRun("EvrevelCharacter");
        return Host.Fight("Nibbit").Enemies[0];
    }

    public static PlayerCombatState Piles => Host.Player.PlayerCombatState!;

    public static int Mana => SecondaryResourceCmd.Get(Host.Player, ManaConstants.FullId);

    public static void SetMana(int amount) => SecondaryResourceCmd.Set(Host.Player, ManaConstants.FullId, amount).GetAwaiter().GetResult();

    public static int Me<T>() where T : PowerModel => Host.Player.Creature.GetPowerAmount<T>();

    public static int Count<T>(CardPile pile) => pile.Cards.Count(c => c is T);

    public static CardModel ToPile(string name, PileType pile)
    {
        var card = Host.Combat.CreateCard(Host.Model<CardModel>(name), Host.Player);
        CardPileCmd.AddGeneratedCardToCombat(card, pile, Host.Player).GetAwaiter().GetResult();
        return card;
    }

    public static void Energy(int amount) => PlayerCmd.GainEnergy(amount, Host.Player).GetAwaiter().GetResult();
}

public class CardsPart1Tests
{
    [Theory]
    [InlineData("Cscsmc", "Cscsmcpower", 2)]
    [InlineData("Csdw", "Csdwpower", 1)]
    [InlineData("Csyhnt", "Csyhntpower", 1)]
    [InlineData("Cslsqy", "Cslsqypower", 1)]
    [InlineData("Csjyzg", "Csjyzgpower", 1)]
    [InlineData("Csxnss", "Csapower", 1)]
    public void PowerCardsApplyTheirPower(string card, string power, int amount)
    {
        Part1.Fight();
        Host.Hand(card);
        Assert.Equal(UnplayableReason.None, Host.Play(card));
        Assert.Equal(amount, Host.Player.Creature.Powers.Single(p => p.GetType().Name == power).Amount);
    }

    [Fact]
    public void UpgradedCslsqyIsRetainedAtTurnEnd()
    {
        Part1.Fight();
        var card = Host.Hand("Cslsqy")[0];
        CardCmd.Upgrade(card);
        Host.EndTurn();
        Assert.Contains(card, Part1.Piles.Hand.Cards);
    }

    [Fact]
    public void CscrzsTakesStrengthAndItsExhaustTakesMore()
    {
        var enemy = Part1.Fight();
        Host.Hand("Cscrzs");
        Host.Play("Cscrzs", 1);
        var exhausted = Part1.Count<Cscrzs>(Part1.Piles.ExhaustPile) * 2;
        Assert.Equal((3, -3 - exhausted, 30), (enemy.GetPowerAmount<Mlgwrh>(), enemy.GetPowerAmount<StrengthPower>(), enemy.MaxHp));
    }

    [Fact]
    public void CscsfBlocksAndShufflesTwoCszzIntoDiscard()
    {
        Part1.Fight();
        Host.Hand("Cscsf");
        Host.Play("Cscsf");
        Assert.Equal((11, 1, 2, 2), (Host.Player.Creature.Block, Part1.Me<Cscsfpower>(), Part1.Count<Cszz>(Part1.Piles.DiscardPile), Part1.Mana));
    }

    [Fact]
    public void CscskcGetsCheaperWithEachCspyPlayAndMarksEveryEnemyPerFivePileCards()
    {
        var enemy = Part1.Fight();
        Host.ApplyPower("Mlyq", 43);
        var cscskc = Host.Hand("Cscskc", "Cscspy")[0];
        Assert.Equal(44, cscskc.GetEnergyCostWithModifiers());
        Host.Play("Cscspy");
        Assert.Equal(0, cscskc.GetEnergyCostWithModifiers());
        var stacks = (Part1.Piles.DrawPile.Cards.Count + Part1.Piles.DiscardPile.Cards.Count + Part1.Piles.ExhaustPile.Cards.Count) / 5;
        Assert.Equal(UnplayableReason.None, Host.Play("Cscskc"));
        Assert.Equal(stacks, enemy.GetPowerAmount<Mlsxnl>());
        Assert.Contains(cscskc, Part1.Piles.ExhaustPile.Cards);
    }

    [Fact]
    public void CscslzPicksFromTheTopAndRupturesOnTheSecondPlayOfTheTurn()
    {
        var enemy = Part1.Fight();
        var first = (Cscslz)Host.Hand("Cscslz", "Cscslz")[0];
        var top = Part1.Piles.DrawPile.Cards[0];
        Host.Choose(0);
        Host.Play(first);
        Assert.Equal(5, PlayerChoices.LastOptions.Count);
        Assert.Contains(top, Part1.Piles.Hand.Cards);
        Assert.Equal((7, 30), (first.CurrentTopSelectCount, enemy.MaxHp));
        var second = Part1.Piles.Hand.Cards.OfType<Cscslz>().Single();
        Assert.Equal(0, second.GetEnergyCostWithModifiers());
        var exhaustedBefore = Part1.Piles.ExhaustPile.Cards.Count(c => c != second);
        Host.Play(second);
        Assert.Equal(exhaustedBefore + 6, Part1.Piles.ExhaustPile.Cards.Count(c => c != second));
        Assert.InRange(enemy.MaxHp, 20, 25);
    }

    [Fact]
    public void CscspyRaisesMlyqToThreeAndShufflesCszzIn()
    {
        Part1.Fight();
        Host.Hand("Cscspy");
        Host.Play("Cscspy");
        Assert.Equal((3, 3), (Part1.Me<Mlyq>(), Part1.Count<Cszz>(Part1.Piles.DrawPile)));
    }

    [Fact]
    public void CscsyjTradesThreeCszzForCscsytAndAFreeUnlockedCspyCard()
    {
        UnlockState.Current = new UnlockState();
        UnlockRuntime.Obtain(typeof(EVREVEL.Scripts.Timeline.EVREVELCharacterEpoch));
        try
        {
            Part1.Fight();
            Host.Hand("Cscspy", "Cscsyj");
            Host.Play("Cscspy");
            Host.Play("Cscsyj");
            Assert.Equal((0, 3), (Part1.Count<Cszz>(Part1.Piles.DrawPile), Part1.Count<Cszz>(Part1.Piles.ExhaustPile)));
            Assert.Equal(1, Part1.Count<Cscsyt>(Part1.Piles.Hand));
            var gift = Part1.Piles.Hand.Cards.Last();
            Assert.Contains(MyKeywords.Cspy, gift.Keywords);
            Assert.Equal(0, gift.GetEnergyCostWithModifiers());
        }
        finally { UnlockState.Current = new UnlockState(); }
    }

    [Fact]
    public void CscsytDrawsGivesEnergyAndTurnsTwoMoreIntoCscskc()
    {
        Part1.Fight();
        Host.Hand("Cscsyt");
        var hand = Part1.Piles.Hand.Cards.Count;
        Host.Play("Cscsyt");
        Assert.Equal((hand, 4), (Part1.Piles.Hand.Cards.Count, Part1.Piles.Energy));
        var stacked = new[] { Part1.ToPile("Cscsyt", PileType.Draw), Part1.ToPile("Cscsyt", PileType.Draw) };
        Host.Hand("Cscsyt");
        Host.Play("Cscsyt");
        Assert.All(stacked, c => Assert.Contains(c, Part1.Piles.ExhaustPile.Cards));
        Assert.Equal(1, Part1.Count<Cscskc>(Part1.Piles.Hand));
    }

    [Fact]
    public void CsedxtTransformsCspyAndCurseCardsIntoFreeClassCards()
    {
        Part1.Fight();
        Host.Hand("Cscspy", "Csedxt");
        Host.Play("Cscspy");
        var piles = () => Part1.Piles.DrawPile.Cards.Concat(Part1.Piles.DiscardPile.Cards);
        var targets = piles().Count(c => c.Keywords.Contains(MyKeywords.Cspy) || c.Keywords.Contains(MyKeywords.Mlcf));
        Host.Play("Csedxt");
        var foreign = piles().Where(c => c.GetType().Namespace!.StartsWith("MegaCrit")).ToList();
        Assert.Equal(1, Part1.Me<Csedxtpower>());
        Assert.Equal((targets, targets), (foreign.Count, Part1.Count<Cszz>(Part1.Piles.DrawPile)));
        Assert.All(foreign, c => Assert.Equal(0, c.GetEnergyCostWithModifiers()));
    }

    [Fact]
    public void CshcmyPutsThreeHandCardsOnTopAndDrawsTwo()
    {
        Part1.Fight();
        Host.Hand("Cshcmy");
        var (hand, draw) = (Part1.Piles.Hand.Cards.Count - 1, Part1.Piles.DrawPile.Cards.Count);
        Host.Play("Cshcmy");
        Assert.Equal((hand - 1, draw + 1, 2), (Part1.Piles.Hand.Cards.Count, Part1.Piles.DrawPile.Cards.Count, Part1.Mana));
    }

    [Fact]
    public void CssyszGivesAHandCardCspyWithItsFrameThenRupturesAsDirected()
    {
        var enemy = Part1.Fight();
        var (strike, cscrzs) = (Host.Hand("Mldj")[0], Host.Hand("Cscrzs")[0]);
        Host.Hand("Cssysz");
        var hand = Part1.Piles.Hand.Cards;
        Host.Choose(hand.IndexOf(strike));
        Host.Choose(1);
        Host.Choose(hand.IndexOf(cscrzs));
        Host.Choose(0);
        Host.Play("Cssysz");
        Assert.Contains(MyKeywords.Cspy, strike.Keywords);
        Assert.Contains(STS2RitsuLib.Models.Capabilities.CardCapabilityRuntime.OverlaysFor(strike), o => o.Id == "EVREVEL.cspy-frame");
        Assert.Contains(cscrzs, Part1.Piles.ExhaustPile.Cards);
        Assert.Equal(-2, enemy.GetPowerAmount<StrengthPower>());
        Assert.InRange(enemy.MaxHp, 20, 25);
    }

    [Fact]
    public void CsyjelBurnsMlmdDownToNothing()
    {
        var enemy = Part1.Fight();
        Host.ApplyPower("Mlmd", 8, 1);
        Host.Hand("Csyjel");
        Host.Play("Csyjel", 1);
        Assert.Equal((15, 0), (enemy.CurrentHp, enemy.GetPowerAmount<Mlmd>()));
    }

    [Fact]
    public void CszzDrawsWhenPlayedAndGivesManaWhenHeldAtTurnEnd()
    {
        Part1.Fight();
        Host.Hand("Cszz");
        var hand = Part1.Piles.Hand.Cards.Count;
        Host.Play("Cszz");
        Assert.Equal((hand + 1, 1), (Part1.Piles.Hand.Cards.Count, Part1.Me<Cszzpower>()));
        var held = Host.Hand("Cszz")[0];
        Part1.SetMana(0);
        Host.EndTurn();
        Assert.Equal(5, Part1.Mana);
        Assert.Contains(held, Part1.Piles.ExhaustPile.Cards);
    }

    [Fact]
    public void CsjchxHitsAndCopiesADiscardCardRupturingWhenItLacksCspy()
    {
        var enemy = Part1.Fight();
        Host.Hand("Mldj", "Csjchx");
        Host.Play("Mldj", 1);
        var (exhausted, strikes) = (Part1.Piles.ExhaustPile.Cards.Count, Part1.Count<Mldj>(Part1.Piles.Hand));
        Host.Play("Csjchx", 1);
        Assert.Equal((12, 1, strikes + 1), (enemy.CurrentHp, Part1.Mana, Part1.Count<Mldj>(Part1.Piles.Hand)));
        Assert.Equal(exhausted + 4, Part1.Piles.ExhaustPile.Cards.Count(c => c is not Csjchx));
        Assert.InRange(enemy.MaxHp, 20, 25);
    }

    [Fact]
    public void CsqmtlCostsLessWithMlyqAndSkipsRuptureWhenACspyCardIsDiscarded()
    {
        var enemy = Part1.Fight();
        var (cszz, csqmtl) = (Host.Hand("Cszz")[0], Host.Hand("Csqmtl")[0]);
        Assert.Equal(2, csqmtl.GetEnergyCostWithModifiers());
        Host.ApplyPower("Mlyq", 1);
        Assert.Equal(1, csqmtl.GetEnergyCostWithModifiers());
        var hand = Part1.Piles.Hand.Cards.Count;
        Host.Choose(Part1.Piles.Hand.Cards.IndexOf(cszz));
        Host.Play(csqmtl);
        Assert.Equal((2, Math.Min(hand + 2, Part1.Piles.MaxHandSize)), (Part1.Piles.Energy, Part1.Piles.Hand.Cards.Count));
        Assert.Contains(cszz, Part1.Piles.DiscardPile.Cards);
        Assert.Equal(30, enemy.MaxHp);
    }
}
