/*
 * Each test starts a fresh Brinovik fight through the CardsB helpers, puts the rare card and any
 * helper cards into piles, plays the rare card with Host.Play, and then checks HP, energy, pile
 * counts or powers. Enemies start at 30 HP, so an expected HP of 22 means 8 damage was dealt.
 * Calm() runs before EndTurn so the enemy's attack deals nothing and Lust_God exhausts no card,
 * which keeps turn-end counts predictable. Tests that need a deck card or a second player call
 * Host.StartRun and Host.Fight directly instead of Fight().
 */
using Brinovik.BrinovikCode.Cards;
using Brinovik.BrinovikCode.Cards.Rare;
using Brinovik.BrinovikCode.Cards.Status;
using Brinovik.BrinovikCode.Cards.Token;
using Brinovik.BrinovikCode.Cards.Uncommon;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Host;
using static Tests.CardsB;

namespace Tests;

public class CardsRareTests
{
    [Fact]
    public void AmadzumiConvallariaHitsThenHitsEachTurnFromTheExhaustPile()
    {
        var enemy = Fight()[0];
        Host.Hand("Amadzumi_Convallaria");
        Host.Play("Amadzumi_Convallaria", 1);
        Assert.Equal(22, enemy.CurrentHp);
        // Calm first, so the only turn-end change is the card's own hit: HP goes from 22 to 6,
        // which is 16 more damage.
        Calm();
        Host.EndTurn();
        Assert.Equal(6, enemy.CurrentHp);
    }

    [Fact]
    public void AmadzumiWaterLiliesDrawsAndHitsOncePerEnergyTheDrawnCardsCost()
    {
        var enemy = Fight()[0];
        // Put places each name on top of the draw pile, so these two cards are the ones drawn.
        // Going from 30 to 6 is the total damage of their hits.
        var drawn = Put(PileType.Draw, "Hold_Finger", "Curse_Word");
        Host.Hand("Amadzumi_Water_Lilies");
        Host.Play("Amadzumi_Water_Lilies", 1);
        Assert.All(drawn, c => Assert.Same(S.Hand, c.Pile));
        Assert.Equal(6, enemy.CurrentHp);
    }

    [Fact]
    public void AmuletCreationTechniquePutsFourAmuletsAtTheBottom()
    {
        Fight();
        Host.Hand("Amulet_Creation_Technique");
        Host.Play("Amulet_Creation_Technique");
        // TakeLast reads the bottom four cards of the draw pile.
        Assert.All(S.DrawPile.Cards.TakeLast(4), c => Assert.IsType<Amulet_Throwing>(c));
    }

    [Fact]
    public void BurnFreshAirGivesTenEnergyAndLeavesTheFight()
    {
        Fight();
        Energy(2);
        var card = Host.Hand("Burn_Fresh_Air")[0];
        // Gone checks that the card is in none of the fight's piles, not just that it left the
        // hand.
        Host.Play(card);
        Assert.Equal(10, S.Energy);
        Assert.True(Gone(card));
    }

    [Fact]
    public void CallingPlaysTheChosenExhaustedCardForFree()
    {
        var enemy = Fight()[0];
        // Boroporarapass is the only exhausted card, so it is the one Calling plays. HP going from
        // 30 to 18 is its damage, and energy of 2 shows the exhausted card cost nothing.
        Put(PileType.Exhaust, "Boroporarapass");
        Host.Hand("Calling");
        Host.Play("Calling");
        Assert.Equal((18, 2), (enemy.CurrentHp, S.Energy));
    }

    [Fact]
    public void ChaosCauldronAutoPlaysTheTopThreeDrawCards()
    {
        var enemy = Fight()[0];
        // The three Dew_Exorcism are the top three draw cards. Going from 30 to 6 is 24 damage,
        // which is 8 from each.
        Put(PileType.Draw, "Dew_Exorcism", "Dew_Exorcism", "Dew_Exorcism");
        Host.Hand("ChaosCauldron");
        Host.Play("ChaosCauldron");
        Assert.Equal(6, enemy.CurrentHp);
    }

    [Fact]
    public void EnlightenedOneKillsAndAddsTwoAccelerations()
    {
        // A second enemy keeps the fight going after the first dies, so the hand can still be
        // checked.
        var enemy = Fight("Nibbit", "Nibbit")[0];
        Energy(4);
        Host.Hand("Enlightened_One");
        Host.Play("Enlightened_One", 1);
        Assert.True(enemy.IsDead);
        Assert.Equal(2, S.Hand.Count<AaccelerationBaiSema>());
    }

    [Fact]
    public void ExpansionLastStandGivesEnergyDrawsAndAddsLastStand()
    {
        Fight();
        Host.Hand("Expansion_Last_Stand_Bai_Sema");
        Host.Play("Expansion_Last_Stand_Bai_Sema");
        // Energy, hand size and the one added Last_Stand_Bai_Sema are checked together after the
        // play.
        Assert.Equal((13, 10, 1), (S.Energy, S.Hand.Cards.Count, S.Hand.Count<Last_Stand_Bai_Sema>()));
    }

    [Fact]
    public void FinishBlowHitsDrawsAndEmptiesTheEnergy()
    {
        var enemy = Fight("Nibbit", "Nibbit")[0];
        Host.Hand("Finish_Blow");
        Host.Play("Finish_Blow", 1);
        Assert.True(enemy.IsDead);
        // A second enemy keeps the fight alive after the kill. Eight cards in hand and 0 energy
        // are read after the play.
        Assert.Equal((8, 0), (S.Hand.Cards.Count, S.Energy));
    }

    [Fact]
    public void FullSpiritualPowerExhaustsTheHandForItsCostsAndDraws()
    {
        Fight();
        Host.Hand("Full_Spiritual_Power");
        Host.Play("Full_Spiritual_Power");
        Assert.Equal((6, 4, 6), (S.Energy, S.Hand.Cards.Count, S.ExhaustPile.Cards.Count));
    }

    [Fact]
    public async Task GhostCollectionGainsStrengthHitsAndCountsAKillOnTheDeckCardToo()
    {
        var player = Host.StartRun("BrinovikCharacter");
        // A Ghost_Collection added to the deck lets the test check that a kill by its in-fight
        // copy is also counted on the deck card.
        var deckCard = (Ghost_Collection)player.RunState.CreateCard<Ghost_Collection>(player);
        await CardPileCmd.Add(deckCard, PileType.Deck);
        var enemies = Host.Fight("Nibbit", "Nibbit").Enemies.ToList();
        Host.Hand("Ghost_Collection");
        // Target 2 is the second Nibbit: 30 to 21 is 9 damage, and the play grants 1 Strength.
        Host.Play("Ghost_Collection", 2);
        Assert.Equal((21, 1), (enemies[1].CurrentHp, player.Creature.Power("StrengthPower")));
        // This leaves the first enemy at 5 HP (30 - 25), so the copy's hit kills it.
        Host.Damage(25, 1);
        // The copy is picked by DeckVersion, which ties it to the deck card added above.
        var copy = S.AllCards.OfType<Ghost_Collection>().First(c => c.DeckVersion == deckCard);
        await CardPileCmd.Add(copy, PileType.Hand);
        Host.Play(copy, 1);
        Assert.True(enemies[0].IsDead);
        // A BonusKillCount of 1 on both the copy and the deck card shows the kill was recorded on
        // both. Strength rises from 1 to 2.
        Assert.Equal((1, 1, 2), (copy.BonusKillCount, deckCard.BonusKillCount, player.Creature.Power("StrengthPower")));
    }

    [Fact]
    public void KintokiEnmakenHitsXTimesAndAsManyMoreFromFour()
    {
        var enemy = Fight()[0];
        Host.Hand("Kintoki_Enmaken");
        Host.Play("Kintoki_Enmaken", 1);
        // Starting energy of 3 gives X = 3. That is 3 hits with no extra ones, and 30 to 6 is 24
        // damage, 8 per hit.
        Assert.Equal((6, 0), (enemy.CurrentHp, S.Energy));
        // Calling Fight again starts a new, independent fight inside the same test.
        enemy = Fight()[0];
        Host.ApplyPower("IntangiblePower", 9, 1);
        Energy(1);
        Host.Hand("Kintoki_Enmaken");
        Host.Play("Kintoki_Enmaken", 1);
        // Energy(1) makes 4, so X = 4, which gives 4 hits plus 4 more. Under Intangible that drops
        // HP from 30 to 22, one point per hit.
        Assert.Equal(22, enemy.CurrentHp);
    }

    [Fact]
    public void KintokiResurrectedBarrierShufflesEverythingBackAndDrawsFive()
    {
        Fight();
        Put(PileType.Discard, "Dew_Exorcism", "Dew_Exorcism");
        Put(PileType.Exhaust, "Dew_Exorcism", "Dew_Exorcism");
        Host.Hand("Kintoki_Resurrected_Barrier");
        Host.Play("Kintoki_Resurrected_Barrier");
        // The counts add up to all 15 cards: the 5 dealt, 5 in draw, 2 discarded, 2 exhausted and
        // the played card. One card is left in the exhaust pile.
        Assert.Equal((5, 9, 0, 1), (S.Hand.Cards.Count, S.DrawPile.Cards.Count, S.DiscardPile.Cards.Count, S.ExhaustPile.Cards.Count));
    }

    [Fact]
    public void LewdPatternTurnsEveryEstrusIntoUpgradedTingle()
    {
        Fight();
        Put(PileType.Draw, "Estrus");
        Put(PileType.Discard, "Estrus");
        // Host.Hand adds both cards, and only Lewd_Pattern ([0]) is upgraded.
        CardCmd.Upgrade(Host.Hand("Lewd_Pattern", "Estrus")[0]);
        Host.Play("Lewd_Pattern");
        Assert.Equal(0, S.AllCards.Count(c => c is Estrus));
        // Three Estrus (one in draw, one in discard, one in hand) become three upgraded Tingle.
        Assert.Equal(3, S.AllCards.Count(c => c is Tingle { IsUpgraded: true }));
        // This Estrus is added after the play and still becomes a Tingle by turn end, so the
        // effect outlasts the play.
        Put(PileType.Discard, "Estrus");
        Calm();
        Host.EndTurn();
        Assert.Equal(4, S.AllCards.Count(c => c is Tingle { IsUpgraded: true }));
    }

    [Fact]
    public void LifebloodEarthPlaysTheTopCardForFreeThenHitsTenPerItsCost()
    {
        var enemy = Fight()[0];
        // Each name goes on top in turn, so Curse_Word ends up as the top card. Its free play
        // gives WeakPower, and 30 to 20 is 10 damage.
        Put(PileType.Draw, "Dew_Exorcism", "Curse_Word");
        Host.Hand("Lifeblood_Earth");
        Host.Play("Lifeblood_Earth", 1);
        Assert.Equal((20, 1, 2), (enemy.CurrentHp, enemy.Power("WeakPower"), S.Energy));
    }

    [Fact]
    public void PeopleChantAddsEarthChant()
    {
        Fight();
        Host.Hand("People_Chant");
        Host.Play("People_Chant");
        Assert.Equal(1, S.Hand.Count<Earth_Chant>());
    }

    [Fact]
    public void RevivalExhaustsTheHandForFourDifferentTarotCards()
    {
        Fight();
        Host.Hand("Revival");
        Host.Play("Revival");
        // Counting distinct types checks that the four Tarot cards differ.
        Assert.Equal(4, S.Hand.Cards.OfType<TarotCard>().Select(c => c.GetType()).Distinct().Count());
        Assert.Equal(6, S.ExhaustPile.Cards.Count);
    }

    [Fact]
    public void SensoryDeprivationRemovesEveryEstrusForEnergyAndStrengthThenAddsEstrusWhileHeld()
    {
        Host.StartRun("BrinovikCharacter");
        Host.AddPlayer("EvrevelCharacter"); // the ally's draw adds no Estrus
        Host.Fight("Nibbit");
        Put(PileType.Draw, "Estrus", "Estrus");
        Put(PileType.Discard, "Estrus");
        var cards = Host.Hand("Sensory_Deprivation", "Estrus", "Sensory_Deprivation");
        Host.Play(cards[0]);
        // There are four Estrus in all: two in draw, one in discard and one in hand. All are
        // removed, and the Strength of 4 matches that count.
        Assert.Equal((0, 4, 4), (S.AllCards.Count(c => c is Estrus), S.Energy, Host.Player.Creature.Power("StrengthPower")));
        Calm();
        Host.EndTurn();
        // The second Sensory_Deprivation stays in hand through turn end, which adds the one Estrus
        // checked.
        Assert.Equal(1, S.Hand.Count<Estrus>());
    }

    [Fact]
    public void ShikigamiProcessionAddsThreeShikigamiToHandAndThreeToDraw()
    {
        Fight();
        Host.Hand("ShikigamiProcession");
        Host.Play("ShikigamiProcession");
        Assert.Equal((3, 3), (S.Hand.Count<Shikigami_Of_Brinovik>(), S.DrawPile.Count<Shikigami_Of_Brinovik>()));
    }

    [Fact]
    public void SynchronousAccelerationAddsAnAccelerationPerPlayer()
    {
        Fight();
        Host.Hand("Synchronous_Acceleration");
        Host.Play("Synchronous_Acceleration");
        // There is one player in this fight, so one acceleration is expected.
        Assert.Equal(1, S.DrawPile.Count<AaccelerationBaiSema>());
    }

    [Fact]
    public void TurnFilthAshesRemovesStatusCardsAndReturnsThreeExhaustedCards()
    {
        Fight();
        Put(PileType.Draw, "Tingle", "Estrus", "Tingle");
        Put(PileType.Exhaust, "Dew_Exorcism", "Dew_Exorcism", "Dew_Exorcism", "Dew_Exorcism", "Dew_Exorcism");
        Host.Hand("Turn_Filth_Ashes");
        Host.Play("Turn_Filth_Ashes");
        // Every Tingle is removed, while the Estrus stays in the draw pile.
        Assert.Equal((0, 1), (S.AllCards.Count(c => c is Tingle), S.DrawPile.Count<Estrus>()));
        // Three of the five exhausted Dew_Exorcism return to draw and two stay exhausted.
        Assert.Equal((3, 2), (S.DrawPile.Count<Dew_Exorcism>(), S.ExhaustPile.Count<Dew_Exorcism>()));
    }
}
