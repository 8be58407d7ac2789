/*
 * Each test begins a fresh EvrevelCharacter run through PowersTests.Start, pulled in with the
 * static using together with Me, Foe, Mana and Pile, and fights one Nibbit unless other monsters
 * are named. Powers are applied through Host.ApplyPower, and the test then plays cards, ends turns
 * or gains mana and checks piles, costs and power amounts. ToPile fills a pile with generated
 * cards when the starting deck is not enough. The theories compare a power's base and upgraded
 * form, or several seeds of a random roll.
 */
using EVREVEL.Scripts;
using EVREVEL.Scripts.Cards;
using EVREVEL.Scripts.Powers;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Host;
using static Tests.Evrevel.PowersTests;

namespace Tests.Evrevel;

/// <summary>EVREVEL powers driven by card plays, draws, piles, costs, mana and power changes.</summary>
public class PowersHooksTests
{
    /// <summary>
    /// Creates each named card for the player and adds it to the given pile in order, awaiting each
    /// before the next.
    /// </summary>
    private static async Task ToPile(PileType pile, params string[] names)
    {
        foreach (var name in names)
            await CardPileCmd.AddGeneratedCardToCombat(Host.Combat.CreateCard(Host.Model<CardModel>(name), Host.Player), pile, Host.Player);
    }

    [Fact]
    public void CsapowerRupturesAfterTheNextPlayThenCsbpowerCopiesTheOneAfter()
    {
        Start();
        Host.ApplyPower("Csapower", 1);
        Host.Play("Mldj", 1);
        // The first play after Csapower exhausts one card and swaps Csapower for Csbpower.
        Assert.Equal((1, true, false), (Pile(PileType.Exhaust).Count, Me.HasPower<Csbpower>(), Me.HasPower<Csapower>()));
        Host.Play("Mldj", 1);
        // The next play leaves a copy of Mldj in hand and spends Csbpower.
        Assert.Equal((1, true, false), (Pile(PileType.Hand).Count(n => n == "Mldj"), Me.HasPower<Csapower>(), Me.HasPower<Csbpower>()));
    }

    [Fact]
    public void CscsmcpowerCopiesEachCspyAttackOrSkillPlayed()
    {
        Start();
        Host.ApplyPower("Cscsmcpower", 1);
        Host.Hand("Cszz");
        Host.Play("Cszz");
        Host.Play("Mlfy");
        // Cszz is given and played before Mlfy, and the filtered hand reads Mlfy then Cszz.
        Assert.Equal("Mlfy Cszz", string.Join(" ", Pile(PileType.Hand).Where(n => n is "Cszz" or "Mlfy")));
    }

    [Theory]
    [InlineData("Csedxtpower", "Strike", false)]
    [InlineData("Csedxtpower2", "Defend", true)]
    public async Task CsedxtpowerRupturesOnEachPlayAndMayReturnTheExhaustPileTransformingTentacles(string power, string into, bool upgraded)
    {
        Start();
        Host.ApplyPower(power, 1);
        // Chance is read from the live power, so its BaseValue shows each stage: 11 after a play
        // that kept the pile, and 10 after the play that returned it.
        var chance = Me.GetPower<CsedxtpowerBase>()!.DynamicVars["Chance"];
        Host.Play("Mldj", 1);
        Assert.Equal((11m, 1), (chance.BaseValue, Pile(PileType.Exhaust).Count));
        // Ninety Mlcs02 go into the exhaust pile so the return has tentacles to transform.
        await ToPile(PileType.Exhaust, Enumerable.Repeat("Mlcs02", 90).ToArray());
        Host.Play("Mldj", 1);
        // All cards outside the exhaust pile are checked: no Mlcs card is left, and each card of
        // the row's kind has the row's upgrade state and costs 0, 92 of them in all.
        var cards = Host.Player.PlayerCombatState!.AllCards.Where(c => c.Pile?.Type != PileType.Exhaust).ToList();
        Assert.Equal((0, 10m), (Pile(PileType.Exhaust).Count, chance.BaseValue));
        Assert.DoesNotContain(cards, c => c.GetType().Name.StartsWith("Mlcs"));
        Assert.All(cards.Where(c => c.GetType().Name.StartsWith(into)), c => Assert.Equal((upgraded, 0), (c.IsUpgraded, c.GetEnergyCostWithModifiers())));
        Assert.Equal(92, cards.Count(c => c.GetType().Name.StartsWith(into)));
    }

    [Fact]
    public void CsjyzgpowerLetsRupturePickATypeToKeep()
    {
        Start();
        Host.ApplyPower("Csjyzgpower", 1);
        Host.ApplyPower("Cscsfpower", 2);
        Host.Damage(1);
        Assert.Equal(1, Me.GetPower<Csjyzgpower>()!.FlashCount);
        // Two Cscsfpower stacks rupture two cards each. All 4 exhausted cards are non-attacks, the
        // attack type being the one kept, and the flash counts that one pick.
        Assert.Equal(4, Host.Player.PlayerCombatState!.ExhaustPile.Cards.Count(c => c.Type != CardType.Attack));
    }

    [Fact]
    public void CslsqypowerGivesMlyqPerAttackAndTakesOnePerCardAtTurnEnd()
    {
        Start();
        Host.ApplyPower("Cslsqypower", 1);
        Host.Play("Mldj", 1);
        Host.Play("Mlfy");
        // Mldj and Mlfy bring Mlyq to 3. At turn end it falls to 1 and the power is removed.
        Assert.Equal(3, Me.GetPowerAmount<Mlyq>());
        Host.EndTurn();
        Assert.Equal((1, false), (Me.GetPowerAmount<Mlyq>(), Me.HasPower<Cslsqypower>()));
    }

    [Fact]
    public void CsyhntpowerNumbsAnEnemyByTheMlyqTotalWhenYouGainMlyq()
    {
        Start();
        Host.ApplyPower("Csyhntpower", 2);
        Host.ApplyPower("Mlyq", 2);
        // The fight starts with 1 Mlyq, so the gain makes 3, and two stacks turn that total into 6
        // Mlmd on the Nibbit.
        Assert.Equal(6, Foe.GetPowerAmount<Mlmd>());
    }

    [Fact]
    public void CszzpowerMakesCspyCardsInHandCheaperUntilOneIsPlayedOrTheTurnEnds()
    {
        Start();
        Host.ApplyPower("Cszzpower", 1);
        var card = Host.Hand("Csjchx")[0];
        // Csjchx costs 1 in hand under the power. Playing it leaves 2 of 3 energy and spends the
        // power, and a fresh stack that goes unused is removed at turn end.
        Assert.Equal(1, card.GetEnergyCostWithModifiers());
        Host.Play(card, 1);
        Assert.Equal((2, false), (Host.Player.PlayerCombatState!.Energy, Me.HasPower<Cszzpower>()));
        Host.ApplyPower("Cszzpower", 1);
        Host.EndTurn();
        Assert.False(Me.HasPower<Cszzpower>());
    }

    [Fact]
    public void MlewhhMultipliesEachMlyqAndMlnl1Gain()
    {
        Start();
        Host.ApplyPower("Mlewhh", 2);
        Host.ApplyPower("Mlyq", 3);
        Host.ApplyPower("Mlnl1", 1);
        // With two stacks, a 3 Mlyq gain and a 1 Mlnl1 gain end at totals of 10 and 5.
        Assert.Equal((10, 5), (Me.GetPowerAmount<Mlyq>(), Me.GetPowerAmount<Mlnl1>()));
    }

    [Fact]
    public void MlfmpowerAddsToMlflAttacks()
    {
        Start();
        Host.ApplyPower("Mlfmpower", 5);
        Host.Play("Mldj", 1);
        // The Nibbit's 30 HP drops to 19, 5 of those 11 damage coming from the five stacks.
        Assert.Equal(19, Foe.CurrentHp);
    }

    [Theory]
    [InlineData("Mlgm", 6)]
    [InlineData("Mlgm2", 9)]
    public void MlgmTurnsMlyqGainsIntoMana(string power, int mana)
    {
        Start();
        Host.ApplyPower(power, 1);
        Host.ApplyPower("Mlyq", 3);
        // Mana starts at 3 in these fights, so 3 Mlyq add 3 mana under Mlgm and 6 under Mlgm2.
        Assert.Equal(mana, Mana);
    }

    [Theory]
    [InlineData("Mlcdxnnl", 53)]
    [InlineData("Mlhddlpower", 3)]
    public async Task MlcdxnnlLiftsTheManaCapAndMlhddlpowerBlocksOtherGains(string power, int mana)
    {
        Start();
        Host.ApplyPower(power, 1);
        await ManaConstants.GainMana(Host.Player, 50);
        // From 3 mana, the 50 gain lands in full (53) once the cap is lifted, and not at all under
        // Mlhddlpower.
        Assert.Equal(mana, Mana);
    }

    [Fact]
    public async Task MlsmmzCapsTheManaOfOtherCharactersAndShowsMlml()
    {
        Host.StartRun("Ironclad");
        Host.Fight("Nibbit");
        await ManaConstants.GainMana(Host.Player, 15);
        // For Ironclad the cap follows Mlsmmz: 15 gained stops at 10 with 10 stacks, and after 10
        // more stacks the next 15 stops at 20.
        Assert.Equal((10, 10, 1), (Mana, Me.GetPowerAmount<Mlsmmz>(), Me.GetPowerAmount<Mlml>()));
        Host.ApplyPower("Mlsmmz", 10);
        await ManaConstants.GainMana(Host.Player, 15);
        Assert.Equal(20, Mana);
    }

    [Fact]
    public void MlxhtzLowersManaCostsForTheTurn()
    {
        Start();
        Host.ApplyPower("Mlxhtz", 2);
        Host.Hand("Mldcjb");
        // Two stacks make Mldcjb playable from 3 mana, leaving 1, and the power ends with the
        // turn.
        Assert.Equal(UnplayableReason.None, Host.Play("Mldcjb", 1));
        Assert.Equal(1, Mana);
        Host.EndTurn();
        Assert.False(Me.HasPower<Mlxhtz>());
    }

    [Theory]
    [InlineData(1, true, "Mlpg")]
    [InlineData(2, true, "Mlcs01")]
    [InlineData(2, true, "Mldjlx")]
    [InlineData(1, false, "Csdw")]
    public async Task CsdwpowerFetchesRaresOrTentaclesAtTurnStartElseReturnsCsdw(int seed, bool rare, string fetched)
    {
        // The seed fixes the turn-start roll. Rows that expect a rare put Mlpg into the draw pile,
        // and every row puts Csdw into the discard pile as the fallback.
        Host.StartRun("EvrevelCharacter", seed);
        Host.Fight("Nibbit");
        if (rare) await ToPile(PileType.Draw, "Mlpg");
        await ToPile(PileType.Discard, "Csdw");
        // Under Mlwxjynl the fetched cards arrive as free Mldjlx, so this row also expects no
        // Mlcs01 and no costly Mldjlx in hand.
        if (fetched == "Mldjlx") Host.ApplyPower("Mlwxjynl", 2);
        Host.ApplyPower("Csdwpower", 1);
        Host.EndTurn();
        var combat = Host.Player.PlayerCombatState!;
        // A fetched rare must cost 0; Csdw and Mlcs01 are matched by name alone.
        Assert.Contains(combat.Hand.Cards, c => c.GetType().Name == fetched && (fetched is "Csdw" or "Mlcs01" || c.GetEnergyCostWithModifiers() == 0));
        if (seed == 2) Assert.DoesNotContain(combat.DrawPile.Cards, c => c is Mlcs01);
        if (fetched == "Mldjlx") Assert.DoesNotContain(combat.Hand.Cards, c => c is Mlcs01 || c is Mldjlx && c.GetEnergyCostWithModifiers() > 0);
        Assert.False(Me.HasPower<Csdwpower>());
    }

    [Theory]
    [InlineData("Mlwxjynl", false)]
    [InlineData("Mlwxjynl2", true)]
    public void MlwxjynlTurnsNonMlflCardsIntoFreeMldjlxAndEveryTenthMlflPlayIntoShivThrowCard(string power, bool upgraded)
    {
        Start("Nibbit", "Nibbit", "Nibbit", "Nibbit");
        // The power returned by ApplyPower also provides the icon label, which is read after each
        // play.
        var label = (STS2RitsuLib.Combat.Ui.ExtraCornerAmountLabels.IPowerExtraIconAmountLabelSpecsProvider)Host.ApplyPower(power, 2)!;
        for (var i = 0; i < 10; i++)
        {
            // Each Mlfy put into the hand is played as Mldjlx, so the power has already turned it.
            // The red counter shows plays modulo 10 and reads 0 on the tenth.
            Host.Hand("Mlfy");
            Assert.Equal(UnplayableReason.None, Host.Play("Mldjlx", 1));
            Assert.Equal($"[color=red]{(i + 1) % 10}[/color]", label.GetPowerExtraIconAmountLabelSpecs().Single().Text);
        }
        Assert.Contains(Host.Player.PlayerCombatState!.Hand.Cards, c => c is ShivThrowCard && c.IsUpgraded == upgraded);
        Host.EndTurn();
        // Turn end takes one of the two stacks, and every hand card is Mldj, Mllz or an Mldjlx
        // that matches the row's upgrade.
        Assert.Equal(1, Me.Powers.Single(p => p.GetType().Name == power).Amount);
        Assert.All(Host.Player.PlayerCombatState!.Hand.Cards, c => Assert.True(c is Mldj or Mllz || c is Mldjlx { IsUpgraded: var u } && u == upgraded, c.ToString()));
    }

    [Theory]
    [InlineData("Mlyqfj", 1)]
    [InlineData("Mlyqfj2", 2)]
    public async Task MlyqfjCopiesYqtxCardsForTheEnemyTurnAndPlaysThePickedOnesWhenHit(string power, int played)
    {
        Start();
        // Two Mlmllb in the draw pile give the power cards to copy.
        await ToPile(PileType.Draw, "Mlmllb", "Mlmllb");
        Host.ApplyPower(power, 1);
        // Queues picks 0 and 1 for the copy choice the power offers.
        Host.Choose(0, 1);
        Host.EndTurn();
        // Auto-plays in the combat history count the copies played when hit: 1 for the base power
        // and 2 for the upgraded one.
        Assert.Equal(played, MegaCrit.Sts2.Core.Combat.CombatManager.Instance.History.CardPlaysFinished.Count(e => e.CardPlay.IsAutoPlay));
        // Three cards with the Counter keyword end in the exhaust pile.
        Assert.Equal(3, Host.Player.PlayerCombatState!.ExhaustPile.Cards.Count(c => c.Keywords.Contains(EVREVEL.Scripts.Keywords.MyKeywords.Counter)));
    }

    [Fact]
    public void MlcjxtnlBoostsAndMarksMltxHitsGivesManaAndShieldsFromMarkedEnemiesUntilMlyqIsGained()
    {
        Start();
        Host.ApplyPower("Mlcjxtnl", 4);
        Host.Hand("Mllz");
        Host.Play("Mllz");
        // Four stacks boost Mllz so the Nibbit drops to 21 and takes one mark.
        Assert.Equal((21, 1), (Foe.CurrentHp, Foe.GetPowerAmount<Mlcjxtnlbj>()));
        Host.EndTurn();
        // The marked Nibbit's attack leaves the player at 70, and mana is 10 after the turn.
        Assert.Equal((65, 10), (Me.CurrentHp, Mana));
        // Gaining Mlyq ends Mlcjxtnl.
        Host.ApplyPower("Mlyq", 1);
        Assert.False(Me.HasPower<Mlcjxtnl>());
    }

    [Fact]
    public void MlcjxtnlbjLowersMlnl1WhenItsOwnerTakesALethalHit()
    {
        Start("Nibbit", "Nibbit");
        Host.ApplyPower("Mlcjxtnl", 1);
        Host.ApplyPower("Mlcjxtnlbj", 1, 1);
        // Thirty damage is lethal to the marked first Nibbit, and Mlnl1 ends at 1.
        Host.Damage(30, 1);
        Assert.Equal(1, Me.GetPowerAmount<Mlnl1>());
    }

    [Theory]
    [InlineData("Mljw", "Mljwnl", 0, 3)]
    [InlineData("Mlhfly", "Mljqzs", 1, 1)]
    [InlineData("Mlmlbf", "Mlmlbfbnl", 0, 1)]
    [InlineData("Mlmllb", "Mlmllbnl", 0, 1)]
    [InlineData("Mlzbac", "Mlmmtz", 0, 50)]
    public void CountersAreAppliedByTheirCards(string card, string power, int target, int amount)
    {
        Start();
        Host.Hand(card);
        // Each card is played at target 1, the first enemy; a row with target 0 expects its power
        // on the player instead.
        Assert.Equal(UnplayableReason.None, Host.Play(card, 1));
        Assert.Equal(amount, Host.Target(target)!.Powers.Single(p => p.GetType().Name == power).Amount);
    }
}
