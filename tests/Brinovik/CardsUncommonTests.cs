/*
 * Each test plays one uncommon Brinovik card in a fresh fight through the Host harness and checks
 * the result. A test opens combat with Fight(), may seed a pile with Put, places the card in hand
 * and calls Host.Play. It then asserts on enemy HP, powers, energy, or which pile a card object
 * ends up in. Any choice the card asks for is queued with Host.Choose before the play.
 * Single-target attacks pass 1 as the second Host.Play argument, and several checks compare tuples
 * so that one failure reports every related value at once.
 */
using Brinovik.BrinovikCode.Cards;
using Brinovik.BrinovikCode.Cards.Status;
using Brinovik.BrinovikCode.Cards.Token;
using Brinovik.BrinovikCode.Cards.Uncommon;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Host;
using static Tests.CardsB;

namespace Tests;

public class CardsUncommonTests
{
    /// <summary>
    /// Each row gives a power card, the power it should leave on the player, and the stack count
    /// after one play from hand. Ghost_Storm and Little_Flame are the rows that expect more than
    /// one stack.
    /// </summary>
    [Theory]
    [InlineData("Bathe_Body_And_Mind", "Bathe_Body_And_Mind_Power", 1)]
    [InlineData("Fox_Fire_Candle", "Fox_Fire_Candle_Power", 1)]
    [InlineData("Ghost_Storm", "Ghost_Storm_Power", 3)]
    [InlineData("Little_Flame", "Little_Flame_Power", 4)]
    [InlineData("ExpansionAaccelerationBaiSema", "ExpansionAaccelerationBaiSemaPower", 1)]
    [InlineData("Spiritual_Form", "Spiritual_Form_Power", 1)]
    [InlineData("Tiheera", "Tiheera_Power", 1)]
    [InlineData("Wish_Stars", "Wish_Stars_Power", 1)]
    public void PowerCardsApplyTheirPower(string card, string power, int amount)
    {
        Fight();
        Host.Hand(card);
        Host.Play(card);
        Assert.Equal(amount, Host.Player.Creature.Power(power));
    }

    [Fact]
    public void BoroporarapassHitsAndAddsARandomStatusCard()
    {
        var enemy = Fight()[0];
        Host.Hand("Boroporarapass");
        Host.Play("Boroporarapass", 1);
        Assert.Equal(18, enemy.CurrentHp);
        // The added card is read from the last hand slot and is checked only by rarity, because
        // which status card it is varies from run to run.
        Assert.Equal(CardRarity.Status, S.Hand.Cards[^1].Rarity);
    }

    [Fact]
    public void ChaosElixirAutoPlaysTheTopDrawCardAtARandomEnemyAndExhaustsIt()
    {
        var enemy = Fight()[0];
        // The seeded Dew_Exorcism is the card that gets auto-played. The enemy is left at the same
        // 22 HP as in DewExorcismHits, and the card lands in the exhaust pile rather than the
        // discard pile.
        var dew = Put(PileType.Draw, "Dew_Exorcism")[0];
        Host.Hand("Chaos_Elixir");
        Host.Play("Chaos_Elixir");
        Assert.Equal(22, enemy.CurrentHp);
        Assert.Same(S.ExhaustPile, dew.Pile);
    }

    [Fact]
    public void ContinuousChantTakesTwoChosenSkillsFromTheDrawPile()
    {
        Fight();
        var picked = Put(PileType.Draw, "Unsure_To_Temper", "Dew_Exorcism", "Fast_Step");
        Host.Hand("Continuous_Chant");
        // Choices 0 and 1 end up taking the first and third seeded cards while Dew_Exorcism stays
        // in the draw pile. This shows the option list offers only the two skills, so the indices
        // count skills, not draw pile positions.
        Host.Choose(0, 1);
        Host.Play("Continuous_Chant");
        Assert.All(new[] { picked[0], picked[2] }, c => Assert.Same(S.Hand, c.Pile));
        Assert.Same(S.DrawPile, picked[1].Pile);
    }

    [Fact]
    public void CrabCrotchLowersEveryEnemysStrengthAndTransformsTheChosenCardIntoEstrus()
    {
        var enemies = Fight("Nibbit", "Nibbit");
        var dew = Host.Hand("Crab_Crotch_Hip_Swing_Dance", "Dew_Exorcism")[1];
        Host.Choose(5);
        Host.Play("Crab_Crotch_Hip_Swing_Dance");
        // Both Nibbits must carry 8 stacks of the dance power and -8 Strength, and the pair is
        // compared as a tuple for each enemy.
        Assert.All(enemies, e => Assert.Equal((8, -8), (e.Power("CrabCrotchHipSwingDancePower"), e.Power("StrengthPower"))));
        // A Pile of null means the chosen card object left combat entirely, rather than moving to
        // another pile.
        Assert.Null(dew.Pile);
        Assert.IsType<Estrus>(S.Hand.Cards[5]);
        // Lust_God: 11 + the two cards added, less the exhausted one; the transform leaves the count as it was.
        Assert.Equal(12, Host.Player.Creature.MaxHp);
    }

    [Fact]
    public void CravingForLoveHitsAndShufflesTwoCopiesIntoTheDrawPile()
    {
        var enemy = Fight()[0];
        Host.Hand("Craving_For_Love");
        Host.Play("Craving_For_Love", 1);
        // The copies are counted by type, so exactly two Craving_For_Love cards must be in the
        // draw pile. The played card itself is not among them.
        Assert.Equal((15, 2), (enemy.CurrentHp, S.DrawPile.Count<Craving_For_Love>()));
    }

    [Fact]
    public void CurseReturnAppliesCursePowerPerCurseCard()
    {
        var enemy = Fight()[0];
        // Two curses in the draw pile and one in the discard pile must give 3 stacks of
        // Curse_Power, so the card has to count both piles.
        Put(PileType.Draw, "Curse", "Curse");
        Put(PileType.Discard, "Curse");
        Host.Hand("Curse_Return");
        Host.Play("Curse_Return", 1);
        Assert.Equal(3, enemy.Power("Curse_Power"));
    }

    [Fact]
    public void CurseWordDrawsAndAppliesWeakAndCurse()
    {
        var enemy = Fight()[0];
        Host.Hand("Curse_Word");
        Host.Play("Curse_Word", 1);
        Assert.Equal((6, 1, 1), (S.Hand.Cards.Count, enemy.Power("WeakPower"), enemy.Power("Curse_Power")));
    }

    [Fact]
    public void DewExorcismHits()
    {
        var enemy = Fight()[0];
        Host.Hand("Dew_Exorcism");
        Host.Play("Dew_Exorcism", 1);
        Assert.Equal(22, enemy.CurrentHp);
    }

    [Fact]
    public void DivinationAddsATarotCardToHand()
    {
        Fight();
        Host.Hand("Divination");
        Host.Play("Divination");
        // The tarot is random, so only its TarotCard base type is checked, on the last hand card.
        Assert.IsAssignableFrom<TarotCard>(S.Hand.Cards[^1]);
    }

    [Fact]
    public void EndureFearPutsThreeExhaustedCardsOnTopOfTheDrawPile()
    {
        Fight();
        Put(PileType.Exhaust, "Dew_Exorcism", "Dew_Exorcism", "Dew_Exorcism", "Dew_Exorcism", "Dew_Exorcism");
        Host.Hand("Endure_Fear");
        Host.Play("Endure_Fear");
        // Five copies are exhausted. The top three draw cards must all be Dew_Exorcism and two
        // copies must stay exhausted, so exactly three move.
        Assert.Equal(3, S.DrawPile.Cards.Take(3).Count(c => c is Dew_Exorcism));
        Assert.Equal(2, S.ExhaustPile.Count<Dew_Exorcism>());
    }

    [Theory]
    [InlineData("Exorcism_Tag_Goki", "Goki_Thaumaturgy", "Exorcism_Tag_Zenki")]
    [InlineData("Exorcism_Tag_Zenki", "Zenki_Thaumaturgy", "Exorcism_Tag_Goki")]
    public void ExorcismTagsPutTheirThaumaturgyAndTheMissingPartnerOnTop(string tag, string thaumaturgy, string partner)
    {
        Fight();
        Host.Hand(tag, tag);
        Host.Play(tag);
        // The first play leaves the partner tag on top with the thaumaturgy beneath it.
        Assert.Equal([partner, thaumaturgy], S.DrawPile.Cards.Take(2).Select(c => c.GetType().Name));
        Energy(3);
        Host.Play(tag);
        // After the second play the two top cards must be thaumaturgy first, then partner, the
        // reverse of the first play.
        Assert.Equal([thaumaturgy, partner], S.DrawPile.Cards.Take(2).Select(c => c.GetType().Name));
    }

    [Fact]
    public void ExpansionAttackBaiSemaPutsAnUpgradedAttackBaiSemaOnTop()
    {
        Fight();
        CardCmd.Upgrade(Host.Hand("Expansion_Attack_Bai_Sema")[0]);
        Host.Play("Expansion_Attack_Bai_Sema");
        // An upgraded card's ToString ends in "+", and these tests use that to tell an upgraded
        // copy from a plain one.
        Assert.Equal("Attack_Bai_Sema+", S.DrawPile.Cards[0].ToString());
    }

    [Fact]
    public void FoxFireChainAddsFoxFiresAndHitsPerFoxFire()
    {
        var enemy = Fight()[0];
        Host.Hand("Fox_Fire_Chain");
        Host.Play("Fox_Fire_Chain", 1);
        // One Fox_Fire goes to the draw pile bottom and one to the hand, and the tuple also pins
        // the enemy at 22 HP.
        Assert.IsType<Fox_Fire>(S.DrawPile.Cards[^1]);
        Assert.Equal((1, 22), (S.Hand.Count<Fox_Fire>(), enemy.CurrentHp));
    }

    [Fact]
    public void FoxFireConflagrationAppliesItsPowerAndAddsAFoxFire()
    {
        Fight();
        Host.Hand("Fox_Fire_Conflagration");
        Host.Play("Fox_Fire_Conflagration");
        Assert.Equal((1, 1), (Host.Player.Creature.Power("FoxfireConflagrationPower"), S.Hand.Count<Fox_Fire>()));
    }

    [Fact]
    public void HoldFingerAddsUpgradedFoxFireAndShikigami()
    {
        Fight();
        CardCmd.Upgrade(Host.Hand("Hold_Finger")[0]);
        Host.Play("Hold_Finger");
        // The last two hand cards, joined with spaces, must be both upgraded tokens in this order.
        Assert.Equal("Fox_Fire+ Shikigami_Of_Brinovik+", string.Join(' ', S.Hand.Cards.TakeLast(2)));
    }

    [Fact]
    public void InfinityMirrorHitsAndWeakensAllThenPlaysItselfFromTheExhaustPile()
    {
        var enemies = Fight("Nibbit", "Nibbit");
        Host.Hand("Infinity_Mirror");
        Host.Play("Infinity_Mirror");
        Assert.All(enemies, e => Assert.Equal((22, 1), (e.CurrentHp, e.Power("WeakPower"))));
        Host.EndTurn();
        // The enemies drop from 22 to 14 after the turn ends, a second 8 damage each. That second
        // hit comes from the card replaying itself out of the exhaust pile.
        Assert.All(enemies, e => Assert.Equal(14, e.CurrentHp));
    }

    [Fact]
    public void NotDieReturnsSixExhaustedCardsToTheBottomOfTheDrawPile()
    {
        Fight();
        Put(PileType.Exhaust, Enumerable.Repeat("Dew_Exorcism", 8).ToArray());
        Host.Hand("Not_Die");
        Host.Play("Not_Die");
        // Eight copies are exhausted and six must come back at the draw pile bottom, leaving two.
        // TakeLast(6) looks at the bottom, not the top.
        Assert.Equal(6, S.DrawPile.Cards.TakeLast(6).Count(c => c is Dew_Exorcism));
        Assert.Equal(2, S.ExhaustPile.Count<Dew_Exorcism>());
    }

    [Fact]
    public void OfferingToMonsterDrawsGainsEnergyAndTurnsTheTopCardIntoEstrus()
    {
        Fight();
        Host.Hand("Offering_To_Monster");
        Host.Play("Offering_To_Monster");
        Assert.Equal((7, 4), (S.Hand.Cards.Count, S.Energy));
        Assert.IsType<Estrus>(S.DrawPile.Cards[0]);
    }

    [Fact]
    public void PlayWithToysShufflesXTinglesIntoTheDrawPile()
    {
        Fight();
        Host.Hand("Play_With_Toys");
        Host.Play("Play_With_Toys");
        // Energy must fall to 0 while exactly three Tingles are shuffled into the draw pile.
        Assert.Equal((0, 3), (S.Energy, S.DrawPile.Count<Tingle>()));
    }

    [Fact]
    public void RealityCheatCodeGainsEnergyWeakensAndLaterAddsCursesFromTheExhaustPile()
    {
        var enemy = Fight()[0];
        Host.Hand("Reality_Cheat_Code");
        Host.Play("Reality_Cheat_Code");
        Assert.Equal((4, 1, 1), (S.Energy, enemy.Power("WeakPower"), enemy.Power("VulnerablePower")));
        Calm();
        Host.EndTurn();
        // AllCards spans every pile, so there must be exactly one Curse after the turn, wherever
        // it ended up.
        Assert.Equal(1, S.AllCards.Count(c => c is Curse));
    }

    [Fact]
    public void RemnantsOfButterflyDreamBlocksAndGivesEnergyWhenHeldAtTheDraw()
    {
        Fight();
        var cards = Host.Hand("Remnants_Of_Butterfly_Dream", "Remnants_Of_Butterfly_Dream");
        CardCmd.Upgrade(cards[1]);
        // Only the plain copy is played for the 10 block. The upgraded copy stays in hand through
        // EndTurn, and energy then reads 4.
        Host.Play(cards[0]);
        Assert.Equal(10, Host.Player.Creature.Block);
        Calm();
        Host.EndTurn();
        Assert.Equal(4, S.Energy);
    }

    [Fact]
    public void SeedsAndMechanismsTakesAnExhaustedCardAndPutsAHandCardOnTop()
    {
        Fight();
        var dew = Put(PileType.Exhaust, "Dew_Exorcism")[0];
        Host.Hand("Seeds_And_Mechanisms");
        // The first hand card is captured before the play, because it is the card expected to go
        // on top of the draw pile.
        var first = S.Hand.Cards[0];
        Host.Choose(0);
        // Two choices are queued for the two prompts. The exhausted Dew_Exorcism is the only
        // exhaust option, and the card at hand index 0 is the captured one.
        Host.Choose(0);
        Host.Play("Seeds_And_Mechanisms");
        Assert.Same(S.Hand, dew.Pile);
        Assert.Same(first, S.DrawPile.Cards[0]);
    }

    [Fact]
    public void SelfishCryPutsACurseAtTheBottomAndCursesTheEnemy()
    {
        var enemy = Fight()[0];
        Host.Hand("Selfish_Cry");
        Host.Play("Selfish_Cry", 1);
        // Here the curse must be at the draw pile bottom. SpiritualPoison below checks the top
        // instead.
        Assert.IsType<Curse>(S.DrawPile.Cards[^1]);
        Assert.Equal(2, enemy.Power("Curse_Power"));
    }

    [Fact]
    public void ShockTherapyExhaustsTheChosenCardsForEnergyEach()
    {
        Fight();
        Host.Hand("Shock_Therapy");
        Host.Choose(0, 1);
        Host.Play("Shock_Therapy");
        // The cards at hand indices 0 and 1 are chosen; afterwards the hand holds 3 cards and
        // energy is 4.
        Assert.Equal((3, 4), (S.Hand.Cards.Count, S.Energy));
    }

    [Fact]
    public void SpiritualPoisonPutsACurseOnTopHitsAndCurses()
    {
        var enemy = Fight()[0];
        Host.Hand("Spiritual_Poison");
        Host.Play("Spiritual_Poison", 1);
        Assert.IsType<Curse>(S.DrawPile.Cards[0]);
        Assert.Equal((24, 2), (enemy.CurrentHp, enemy.Power("Curse_Power")));
    }

    [Fact]
    public void TarotCardsAddsTwoDifferentTarotCardsWhenUpgraded()
    {
        Fight();
        CardCmd.Upgrade(Host.Hand("Tarot_Cards")[0]);
        Host.Play("Tarot_Cards");
        var tarots = S.Hand.Cards.OfType<TarotCard>().ToList();
        // Two tarots of the same type would count as one distinct type, so this assertion fails if
        // the upgraded card repeats a type.
        Assert.Equal(2, tarots.Select(c => c.GetType()).Distinct().Count());
    }

    [Fact]
    public void UnsureToTemperGainsEnergyAndIsExhausted()
    {
        Fight();
        var card = Host.Hand("Unsure_To_Temper")[0];
        Host.Play(card);
        Assert.Equal(4, S.Energy);
        // The same card object must sit in the exhaust pile after the play, not in the discard
        // pile.
        Assert.Same(S.ExhaustPile, card.Pile);
    }

    [Fact]
    public void WitchEconomicsExhaustsTheTopCardForTwiceItsCostWhenUpgraded()
    {
        Fight();
        // Hold_Finger is seeded as the draw pile card that Witch_Economics consumes. The energy
        // rise to 7 then comes from that card's cost, doubled because this copy is upgraded.
        var top = Put(PileType.Draw, "Hold_Finger")[0];
        CardCmd.Upgrade(Host.Hand("Witch_Economics")[0]);
        Host.Play("Witch_Economics");
        Assert.Equal(7, S.Energy);
        Assert.Same(S.ExhaustPile, top.Pile);
    }

    [Fact]
    public void WitchHousingComplexHitsForEachExhaustedCard()
    {
        var enemy = Fight()[0];
        Put(PileType.Exhaust, "Dew_Exorcism", "Dew_Exorcism", "Dew_Exorcism", "Dew_Exorcism");
        Host.Hand("Witch_Housing_Complex");
        Host.Play("Witch_Housing_Complex", 1);
        // Four copies are seeded in the exhaust pile so the damage scales by that count, and the
        // enemy must end at 26 HP.
        Assert.Equal(26, enemy.CurrentHp);
    }

    [Fact]
    public void WombSummoningDrawsUpToSevenAndPutsTwoEstrusOnTop()
    {
        Fight();
        Host.Hand("Womb_Summoning");
        Host.Play("Womb_Summoning");
        Assert.Equal(7, S.Hand.Cards.Count);
        // The hand must be at 7 and both of the two top draw cards must be Estrus.
        Assert.All(S.DrawPile.Cards.Take(2), c => Assert.IsType<Estrus>(c));
    }
}
