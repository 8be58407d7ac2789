/*
 * Exercises EVREVEL cards in a one-Nibbit fight. NibbitFight bundles the setup and read-outs:
 * Piles for the combat piles, Mana for the secondary resource, Me for player power amounts, Count
 * for typed pile counts, and ToPile and Energy for seeding cards and energy. Its async game
 * commands are blocked on with GetAwaiter().GetResult(), so each effect has landed before the next
 * line runs. Tests play cards through Host and compare energy costs, pile contents, Strength, Mana
 * and the enemy's MaxHp. Wherever a rupture is expected, the enemy's MaxHp is checked only within
 * a range.
 */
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

/// <summary>Shortcuts for the card tests: a fresh EVREVEL run fighting one Nibbit (30 HP).</summary>
internal static class NibbitFight
{
    public static Creature Fight()
    {
        Host.StartRun("EvrevelCharacter");
        return Host.Fight("Nibbit").Enemies[0];
    }

    public static PlayerCombatState Piles => Host.Player.PlayerCombatState!;

    /// <summary>
    /// Mana is read by the full resource id, so this stays in step with whatever the cards write
    /// through ManaConstants.FullId.
    /// </summary>
    public static int Mana => SecondaryResourceCmd.Get(Host.Player, ManaConstants.FullId);

    public static void SetMana(int amount) => SecondaryResourceCmd.Set(Host.Player, ManaConstants.FullId, amount).GetAwaiter().GetResult();

    public static int Me<T>() where T : PowerModel => Host.Player.Creature.GetPowerAmount<T>();

    public static int Count<T>(CardPile pile) => pile.Cards.Count(c => c is T);

    /// <summary>
    /// The card is created in combat owned by the player and added as a generated card, so it is a
    /// distinct object the caller can later look for in a pile.
    /// </summary>
    public static CardModel ToPile(string name, PileType pile)
    {
        var card = Host.Combat.CreateCard(Host.Model<CardModel>(name), Host.Player);
        CardPileCmd.AddGeneratedCardToCombat(card, pile, Host.Player).GetAwaiter().GetResult();
        return card;
    }

    public static void Energy(int amount) => PlayerCmd.GainEnergy(amount, Host.Player).GetAwaiter().GetResult();
}

public class CsCardsTests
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
        NibbitFight.Fight();
        Host.Hand(card);
        // UnplayableReason.None means the play actually happened; the power lookup by class name
        // then lets Csxnss map to the differently named Csapower.
        Assert.Equal(UnplayableReason.None, Host.Play(card));
        Assert.Equal(amount, Host.Player.Creature.Powers.Single(p => p.GetType().Name == power).Amount);
    }

    [Fact]
    public void UpgradedCslsqyIsRetainedAtTurnEnd()
    {
        NibbitFight.Fight();
        var card = Host.Hand("Cslsqy")[0];
        CardCmd.Upgrade(card);
        Host.EndTurn();
        Assert.Contains(card, NibbitFight.Piles.Hand.Cards);
    }

    [Fact]
    public void CscrzsTakesStrengthAndItsExhaustTakesMore()
    {
        var enemy = NibbitFight.Fight();
        Host.Hand("Cscrzs");
        Host.Play("Cscrzs", 1);
        // The extra Strength loss is 2 per Cscrzs that ended up exhausted. With one exhausted the
        // expected Strength is -3 - 2 = -5, and with none it is -3.
        var exhausted = NibbitFight.Count<Cscrzs>(NibbitFight.Piles.ExhaustPile) * 2;
        Assert.Equal((3, -3 - exhausted, 30), (enemy.GetPowerAmount<Mlgwrh>(), enemy.GetPowerAmount<StrengthPower>(), enemy.MaxHp));
    }

    [Fact]
    public void CscsfBlocksAndShufflesTwoCszzIntoDiscard()
    {
        NibbitFight.Fight();
        Host.Hand("Cscsf");
        Host.Play("Cscsf");
        Assert.Equal((11, 1, 2, 2), (Host.Player.Creature.Block, NibbitFight.Me<Cscsfpower>(), NibbitFight.Count<Cszz>(NibbitFight.Piles.DiscardPile), NibbitFight.Mana));
    }

    [Fact]
    public void CscskcGetsCheaperWithEachCspyPlayAndMarksEveryEnemyPerFivePileCards()
    {
        var enemy = NibbitFight.Fight();
        Host.ApplyPower("Mlyq", 43);
        var cscskc = Host.Hand("Cscskc", "Cscspy")[0];
        // With 43 Mlyq applied the card's cost reads 44; after one Cspy play it must drop to 0.
        Assert.Equal(44, cscskc.GetEnergyCostWithModifiers());
        Host.Play("Cscspy");
        Assert.Equal(0, cscskc.GetEnergyCostWithModifiers());
        // Integer division by 5 is taken before the play, so the exhausted Cscskc is not counted.
        // For example, 14 cards across the three piles give 2 stacks.
        var stacks = (NibbitFight.Piles.DrawPile.Cards.Count + NibbitFight.Piles.DiscardPile.Cards.Count + NibbitFight.Piles.ExhaustPile.Cards.Count) / 5;
        Assert.Equal(UnplayableReason.None, Host.Play("Cscskc"));
        Assert.Equal(stacks, enemy.GetPowerAmount<Mlsxnl>());
        Assert.Contains(cscskc, NibbitFight.Piles.ExhaustPile.Cards);
    }

    [Fact]
    public void CscslzPicksFromTheTopAndRupturesOnTheSecondPlayOfTheTurn()
    {
        var enemy = NibbitFight.Fight();
        var first = (Cscslz)Host.Hand("Cscslz", "Cscslz")[0];
        // The current top draw card is captured so the test can check that choice 0 moved it to
        // the hand.
        var top = NibbitFight.Piles.DrawPile.Cards[0];
        Host.Choose(0);
        Host.Play(first);
        Assert.Equal(5, PlayerChoices.LastOptions.Count);
        Assert.Contains(top, NibbitFight.Piles.Hand.Cards);
        Assert.Equal((7, 30), (first.CurrentTopSelectCount, enemy.MaxHp));
        var second = NibbitFight.Piles.Hand.Cards.OfType<Cscslz>().Single();
        Assert.Equal(0, second.GetEnergyCostWithModifiers());
        // The second copy is excluded from both counts, so the difference measures only the six
        // other cards the rupture exhausts.
        var exhaustedBefore = NibbitFight.Piles.ExhaustPile.Cards.Count(c => c != second);
        Host.Play(second);
        Assert.Equal(exhaustedBefore + 6, NibbitFight.Piles.ExhaustPile.Cards.Count(c => c != second));
        Assert.InRange(enemy.MaxHp, 20, 25);
    }

    [Fact]
    public void CscspyRaisesMlyqToThreeAndShufflesCszzIn()
    {
        NibbitFight.Fight();
        Host.Hand("Cscspy");
        Host.Play("Cscspy");
        Assert.Equal((3, 3), (NibbitFight.Me<Mlyq>(), NibbitFight.Count<Cszz>(NibbitFight.Piles.DrawPile)));
    }

    [Fact]
    public void CscsyjTradesThreeCszzForCscsytAndAFreeUnlockedCspyCard()
    {
        // Unlock state is global, so it is replaced and the epoch obtained to make unlocked Cspy
        // cards available. The finally block resets it for later tests.
        UnlockState.Current = new UnlockState();
        UnlockRuntime.Obtain(typeof(EVREVEL.Scripts.Timeline.EVREVELCharacterEpoch));
        try
        {
            NibbitFight.Fight();
            Host.Hand("Cscspy", "Cscsyj");
            Host.Play("Cscspy");
            Host.Play("Cscsyj");
            Assert.Equal((0, 3), (NibbitFight.Count<Cszz>(NibbitFight.Piles.DrawPile), NibbitFight.Count<Cszz>(NibbitFight.Piles.ExhaustPile)));
            Assert.Equal(1, NibbitFight.Count<Cscsyt>(NibbitFight.Piles.Hand));
            var gift = NibbitFight.Piles.Hand.Cards.Last();
            Assert.Contains(MyKeywords.Cspy, gift.Keywords);
            Assert.Equal(0, gift.GetEnergyCostWithModifiers());
        }
        finally { UnlockState.Current = new UnlockState(); }
    }

    [Fact]
    public void CscsytDrawsGivesEnergyAndTurnsTwoMoreIntoCscskc()
    {
        NibbitFight.Fight();
        Host.Hand("Cscsyt");
        var hand = NibbitFight.Piles.Hand.Cards.Count;
        Host.Play("Cscsyt");
        // The hand count is unchanged because the played Cscsyt leaves and one card is drawn, and
        // energy reads 4.
        Assert.Equal((hand, 4), (NibbitFight.Piles.Hand.Cards.Count, NibbitFight.Piles.Energy));
        // The two copies seeded in the draw pile are the ones the second play must exhaust in
        // exchange for one Cscskc in hand.
        var stacked = new[] { NibbitFight.ToPile("Cscsyt", PileType.Draw), NibbitFight.ToPile("Cscsyt", PileType.Draw) };
        Host.Hand("Cscsyt");
        Host.Play("Cscsyt");
        Assert.All(stacked, c => Assert.Contains(c, NibbitFight.Piles.ExhaustPile.Cards));
        Assert.Equal(1, NibbitFight.Count<Cscskc>(NibbitFight.Piles.Hand));
    }

    [Fact]
    public void CsedxtTransformsCspyAndCurseCardsIntoFreeClassCards()
    {
        NibbitFight.Fight();
        Host.Hand("Cscspy", "Csedxt");
        Host.Play("Cscspy");
        // The lambda is re-read after the play, so targets counts Cspy and Mlcf cards before
        // Csedxt and foreign counts MegaCrit-namespace cards after it.
        var piles = () => NibbitFight.Piles.DrawPile.Cards.Concat(NibbitFight.Piles.DiscardPile.Cards);
        var targets = piles().Count(c => c.Keywords.Contains(MyKeywords.Cspy) || c.Keywords.Contains(MyKeywords.Mlcf));
        Host.Play("Csedxt");
        var foreign = piles().Where(c => c.GetType().Namespace!.StartsWith("MegaCrit")).ToList();
        Assert.Equal(1, NibbitFight.Me<Csedxtpower>());
        Assert.Equal((targets, targets), (foreign.Count, NibbitFight.Count<Cszz>(NibbitFight.Piles.DrawPile)));
        Assert.All(foreign, c => Assert.Equal(0, c.GetEnergyCostWithModifiers()));
    }

    [Fact]
    public void CshcmyPutsThreeHandCardsOnTopAndDrawsTwo()
    {
        NibbitFight.Fight();
        Host.Hand("Cshcmy");
        // The played Cshcmy is left out of the hand count. Three cards going on top and two drawn
        // then give hand - 1 and draw + 1.
        var (hand, draw) = (NibbitFight.Piles.Hand.Cards.Count - 1, NibbitFight.Piles.DrawPile.Cards.Count);
        Host.Play("Cshcmy");
        Assert.Equal((hand - 1, draw + 1, 2), (NibbitFight.Piles.Hand.Cards.Count, NibbitFight.Piles.DrawPile.Cards.Count, NibbitFight.Mana));
    }

    [Fact]
    public void CssyszGivesAHandCardCspyWithItsFrameThenRupturesAsDirected()
    {
        var enemy = NibbitFight.Fight();
        var (strike, cscrzs) = (Host.Hand("Mldj")[0], Host.Hand("Cscrzs")[0]);
        Host.Hand("Cssysz");
        var hand = NibbitFight.Piles.Hand.Cards;
        // The four queued choices are answered in order: pick the Mldj, option 1, pick the Cscrzs,
        // then option 0. Indices are taken from the live hand list.
        Host.Choose(hand.IndexOf(strike));
        Host.Choose(1);
        Host.Choose(hand.IndexOf(cscrzs));
        Host.Choose(0);
        Host.Play("Cssysz");
        Assert.Contains(MyKeywords.Cspy, strike.Keywords);
        Assert.Contains(STS2RitsuLib.Models.Capabilities.CardCapabilityRuntime.OverlaysFor(strike), o => o.Id == "EVREVEL.cspy-frame");
        Assert.Contains(cscrzs, NibbitFight.Piles.ExhaustPile.Cards);
        Assert.Equal(-2, enemy.GetPowerAmount<StrengthPower>());
        Assert.InRange(enemy.MaxHp, 20, 25);
    }

    [Fact]
    public void CsyjelBurnsMlmdDownToNothing()
    {
        var enemy = NibbitFight.Fight();
        Host.ApplyPower("Mlmd", 8, 1);
        Host.Hand("Csyjel");
        Host.Play("Csyjel", 1);
        // The enemy starts with 8 Mlmd and ends at 15 HP with no Mlmd left.
        Assert.Equal((15, 0), (enemy.CurrentHp, enemy.GetPowerAmount<Mlmd>()));
    }

    [Fact]
    public void CszzDrawsWhenPlayedAndGivesManaWhenHeldAtTurnEnd()
    {
        NibbitFight.Fight();
        Host.Hand("Cszz");
        var hand = NibbitFight.Piles.Hand.Cards.Count;
        Host.Play("Cszz");
        Assert.Equal((hand + 1, 1), (NibbitFight.Piles.Hand.Cards.Count, NibbitFight.Me<Cszzpower>()));
        var held = Host.Hand("Cszz")[0];
        // Mana is zeroed first so the 5 read after EndTurn can come only from the held Cszz, which
        // must then be exhausted.
        NibbitFight.SetMana(0);
        Host.EndTurn();
        Assert.Equal(5, NibbitFight.Mana);
        Assert.Contains(held, NibbitFight.Piles.ExhaustPile.Cards);
    }

    [Fact]
    public void CsjchxHitsAndCopiesADiscardCardRupturingWhenItLacksCspy()
    {
        var enemy = NibbitFight.Fight();
        Host.Hand("Mldj", "Csjchx");
        Host.Play("Mldj", 1);
        // Exhaust size and Mldj count are taken after the strike play, so the later checks measure
        // only Csjchx's effects.
        var (exhausted, strikes) = (NibbitFight.Piles.ExhaustPile.Cards.Count, NibbitFight.Count<Mldj>(NibbitFight.Piles.Hand));
        Host.Play("Csjchx", 1);
        Assert.Equal((12, 1, strikes + 1), (enemy.CurrentHp, NibbitFight.Mana, NibbitFight.Count<Mldj>(NibbitFight.Piles.Hand)));
        // Csjchx itself is excluded, so exactly four other cards must be exhausted by its rupture.
        Assert.Equal(exhausted + 4, NibbitFight.Piles.ExhaustPile.Cards.Count(c => c is not Csjchx));
        Assert.InRange(enemy.MaxHp, 20, 25);
    }

    [Fact]
    public void CsqmtlCostsLessWithMlyqAndSkipsRuptureWhenACspyCardIsDiscarded()
    {
        var enemy = NibbitFight.Fight();
        var (cszz, csqmtl) = (Host.Hand("Cszz")[0], Host.Hand("Csqmtl")[0]);
        Assert.Equal(2, csqmtl.GetEnergyCostWithModifiers());
        Host.ApplyPower("Mlyq", 1);
        Assert.Equal(1, csqmtl.GetEnergyCostWithModifiers());
        var hand = NibbitFight.Piles.Hand.Cards.Count;
        Host.Choose(NibbitFight.Piles.Hand.Cards.IndexOf(cszz));
        Host.Play(csqmtl);
        // Math.Min caps the expected hand at MaxHandSize, since the two new cards could otherwise
        // exceed it.
        Assert.Equal((2, Math.Min(hand + 2, NibbitFight.Piles.MaxHandSize)), (NibbitFight.Piles.Energy, NibbitFight.Piles.Hand.Cards.Count));
        Assert.Contains(cszz, NibbitFight.Piles.DiscardPile.Cards);
        // Discarding the chosen Cspy card skips the rupture, so MaxHp stays at 30.
        Assert.Equal(30, enemy.MaxHp);
    }
}
