/*
 * Each test starts a fresh run and fight through the BrinovikFight helpers and plays cards with
 * Host. It then asserts enemy HP, block, energy and pile contents. Because Lust_God exhausts each
 * played card, exhaust counts include the played cards themselves. Host.Choose queues a choice
 * index ahead of the play that asks for it. The last two tests check every card class in the mod's
 * assembly against the character pool and hover tips.
 */
using BaseLib.Abstracts;
using Brinovik.BrinovikCode.Cards;
using Brinovik.BrinovikCode.Cards.AllIn;
using Brinovik.BrinovikCode.Cards.Ancient;
using Brinovik.BrinovikCode.Cards.Status;
using Brinovik.BrinovikCode.Cards.Token;
using Brinovik.BrinovikCode.Powers;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Host;
using static Tests.BrinovikFight;

namespace Tests;

/// <summary>Brinovik's Basic, Ancient, All-In and Common cards, played in a fight (30 HP Nibbit, 3 energy, Lust_God exhausting played cards).</summary>
public class CardsBasicCommonTests
{
    [Fact]
    public void UpgradedBasicCardsHitHarderBlockMoreAndAddAnUpgradedFoxFire()
    {
        var enemy = Start("Nibbit", "Nibbit");
        Host.Play(Upgraded("BrinovikAttack"), 1);
        Host.Play(Upgraded("BrinovikBlock"));
        Host.Play(Upgraded("Exorcism_Operation_Fox_Fire"), 1);
        // 30 down to 9 is 21 damage from the upgraded attack and Fox Fire together.
        Assert.Equal((9, 8), (enemy.CurrentHp, Host.Player.Creature.Block));
        Assert.True(Assert.Single(Piles.Hand.Cards.OfType<Fox_Fire>()).IsUpgraded);
    }

    [Fact]
    public void ExpansionSlowFeetBaiSemaAppliesItsPowerAndUpgradedStartsInTheOpeningHand()
    {
        Host.StartRun("BrinovikCharacter");
        Await(CardPileCmd.Add(Host.Run.CreateCard<Expansion_Slow_Feet_Bai_Sema>(Host.Player), PileType.Deck));
        Host.Upgrade("Expansion_Slow_Feet_Bai_Sema");
        Host.Fight("Nibbit");
        Host.Hand("Expansion_Slow_Feet_Bai_Sema");
        // Host.Hand added a second copy, so these two plays give the power amount 2. After that,
        // no copy is left in any combat pile.
        Host.Play("Expansion_Slow_Feet_Bai_Sema");
        Host.Play("Expansion_Slow_Feet_Bai_Sema");
        Assert.Equal(2, Host.Player.Creature.GetPowerAmount<SlowFeetBaiSema_Power>());
        Assert.DoesNotContain(Piles.AllCards, c => c is Expansion_Slow_Feet_Bai_Sema);
    }

    [Fact]
    public void FoxFireSwirlHitsAndAddsThreeFreeFoxFiresUpgradedWithIt()
    {
        var enemy = Start("Nibbit", "Nibbit");
        Host.Play(Upgraded("Fox_Fire_Swirl"), 1);
        // The upgraded swirl alone is enough to kill the first 30 HP Nibbit.
        Assert.True(enemy.IsDead);
        var foxFires = Piles.Hand.Cards.OfType<Fox_Fire>().ToList();
        Assert.Equal(3, foxFires.Count);
        Assert.All(foxFires, f => Assert.Equal((true, 0), (f.IsUpgraded, f.GetEnergyCostWithModifiers())));
        Host.Play(foxFires[0], 1);
        // The free Fox Fire takes the other Nibbit from 30 to 21. Energy 2 means only the swirl's
        // one point was spent.
        Assert.Equal((21, 2), (Host.Combat.Enemies[0].CurrentHp, Energy));
    }

    [Fact]
    public void AllInGivesPersonalDestructionOrJackpotAndPersonalDestructionHurtsAtTurnEnd()
    {
        // Seed 1 makes All_In give Personal_Destruction, and seed 2 below gives Jackpot.
        Start(1);
        Host.Hand("All_In");
        Host.Play("All_In");
        Assert.IsType<Personal_Destruction>(Assert.Single(Piles.Hand.Cards));
        Assert.True(Host.Play("Personal_Destruction").HasFlag(UnplayableReason.NotEnoughEnergy));
        // Harmless stops the Nibbits' attacks, so Lust_God's exhausting at turn end is down to
        // Personal_Destruction alone.
        Harmless();
        var exhausted = Piles.ExhaustPile.Cards.Count;
        Host.EndTurn();
        // Four more cards are exhausted at turn end, all from the hurt that Personal_Destruction
        // deals.
        Assert.Equal(exhausted + 4, Piles.ExhaustPile.Cards.Count);

        Start(2);
        Host.Hand("All_In");
        Host.Play("All_In");
        Assert.IsType<Jackpot>(Assert.Single(Piles.Hand.Cards));
    }

    [Fact]
    public void JackpotReturnsExhaustedCardsAndAutoPlaysFiveDrawCardsAtTheEnemy()
    {
        var enemy = Start();
        var jackpot = Host.Hand("Jackpot")[0];
        Host.Damage(15);
        // The 15 damage exhausts three cards and leaves two in the draw pile.
        Assert.Equal((3, 2), (Piles.ExhaustPile.Cards.Count, Piles.DrawPile.Cards.Count));
        Host.Play(jackpot);
        var played = Piles.ExhaustPile.Cards;
        // Five cards end in the exhaust pile and the draw pile is empty, so the three returned
        // cards and the two draw cards were all autoplayed.
        Assert.Equal((5, 0), (played.Count, Piles.DrawPile.Cards.Count));
        Assert.True(Gone(jackpot));
        // Which cards were autoplayed varies, so the expected HP comes from their counts: 6 per
        // attack and 10 per Fox Fire card from 30, with block 5 per BrinovikBlock.
        Assert.Equal(30 - 6 * played.Count(c => c.GetType().Name == "BrinovikAttack")
                        - 10 * played.Count(c => c.GetType().Name == "Exorcism_Operation_Fox_Fire"), enemy.CurrentHp);
        Assert.Equal(5 * played.Count(c => c.GetType().Name == "BrinovikBlock"), Host.Player.Creature.Block);
    }

    [Theory]
    [InlineData("One_Two_Punch", 22, 14, 2)]
    [InlineData("Blow_Of_Spirit", 18, 6, 1)]
    public void AutomaticAttacksPlayThemselvesFromTheExhaustPileBeforeEachHandDraw(string name, int afterPlay, int afterTurn, int energy)
    {
        var enemy = Start();
        Host.Hand(name);
        Host.Play(name, 1);
        // One_Two_Punch deals 8 for one energy. Blow_Of_Spirit deals 12 for two.
        Assert.Equal((afterPlay, energy), (enemy.CurrentHp, Energy));
        Assert.Contains(Piles.ExhaustPile.Cards, c => c.GetType().Name == name);
        Host.EndTurn();
        // At turn end each card replays from the exhaust pile for the same damage. Energy is back
        // at 3, or 4 after Blow_Of_Spirit.
        Assert.Equal((afterTurn, 3 + (name == "Blow_Of_Spirit" ? 1 : 0)), (enemy.CurrentHp, Energy));
    }

    [Fact]
    public void UpgradedBlowOfSpiritCostsTwo()
    {
        Start();
        Host.Play(Upgraded("Blow_Of_Spirit"), 1);
        // Upgraded, it leaves 2 of 3 energy, one less spent than the unupgraded card in the theory
        // above.
        Assert.Equal(2, Energy);
    }

    [Fact]
    public void TachikawaWitchCursesTheTargetAndReplaysFromExhaust()
    {
        var enemy = Start();
        Host.Hand("Tachikawa_Witch");
        Host.Play("Tachikawa_Witch", 1);
        // 3 damage, one Curse_Power on the Nibbit and one Curse card in the draw pile.
        Assert.Equal((27, 1, 1), (enemy.CurrentHp, enemy.GetPowerAmount<Curse_Power>(), Count<Curse>(Piles.DrawPile)));
        Host.EndTurn();
        // The end-of-turn replay takes the Nibbit from 27 to 23.
        Assert.Equal(23, enemy.CurrentHp);
    }

    [Fact]
    public void DangerousPlayPutsACurseOnTopAndHits()
    {
        var enemy = Start();
        Host.Hand("Dangerous_Play");
        Host.Play("Dangerous_Play", 1);
        Assert.Equal(18, enemy.CurrentHp);
        // Cards[0] is the top of the draw pile.
        Assert.IsType<Curse>(Piles.DrawPile.Cards[0]);
    }

    [Fact]
    public void UpgradedFastStepGivesEnergyAndDrawsTwo()
    {
        Start();
        Host.Play(Upgraded("Fast_Step"));
        // Hand: 5 dealt plus the added card, minus the one played, plus 2 drawn = 7.
        Assert.Equal((4, 7), (Energy, Piles.Hand.Cards.Count));
    }

    [Fact]
    public void FemalePheromoneLowersTheTargetsStrengthAndPutsEstrusOnTop()
    {
        var enemy = Start();
        Host.Hand("Female_Pheromone");
        Host.Play("Female_Pheromone", 1);
        Assert.Equal(-3, enemy.GetPowerAmount<StrengthPower>());
        Assert.IsType<Estrus>(Piles.DrawPile.Cards[0]);
    }

    [Fact]
    public void UpgradedFoxFireDefensiveWallPutsThreeUpgradedFoxFiresOnTop()
    {
        Start();
        Host.Play(Upgraded("Fox_Fire_Defensive_Wall"));
        Assert.All(Piles.DrawPile.Cards.Take(3), c => Assert.True(c is Fox_Fire { IsUpgraded: true }));
    }

    [Fact]
    public void HeadlongExhaustsARandomOtherHandCardOrTheChosenOneWhenUpgraded()
    {
        var enemy = Start();
        Host.Hand("Headlong");
        Host.Play("Headlong", 1);
        // 20 damage. Hand: 5 + Headlong − Headlong − one random card = 4. The exhaust pile holds
        // Headlong and that card.
        Assert.Equal((10, 4, 2), (enemy.CurrentHp, Piles.Hand.Cards.Count, Piles.ExhaustPile.Cards.Count));

        enemy = Start();
        var headlong = Upgraded("Headlong");
        var chosen = Piles.Hand.Cards[2];
        // Index 2 is the hand card captured above, since Headlong was added after it at the end of
        // the hand.
        Host.Choose(2);
        Host.Play(headlong, 1);
        Assert.Equal(5, enemy.CurrentHp);
        Assert.Equal(PileType.Exhaust, chosen.Pile?.Type);
    }

    [Fact]
    public void IntoxicatedFistSensualityHitsAndPutsThreeEstrusOnTop()
    {
        var enemy = Start();
        Host.Hand("Intoxicated_Fist_Sensuality");
        Host.Play("Intoxicated_Fist_Sensuality", 1);
        Assert.Equal(12, enemy.CurrentHp);
        Assert.All(Piles.DrawPile.Cards.Take(3), c => Assert.IsType<Estrus>(c));
    }

    [Fact]
    public void InvitationAcceptedHitsPerEstrusAndBreedsEstrusWhileRetained()
    {
        var enemy = Start();
        Host.Hand("Invitation_Accepted", "Invitation_Accepted", "Estrus", "Estrus");
        Host.Play("Invitation_Accepted", 1);
        // With two Estrus in hand the play deals 12.
        Assert.Equal(18, enemy.CurrentHp);
        Host.EndTurn();
        Assert.Contains(Piles.Hand.Cards, c => c.GetType().Name == "Invitation_Accepted");
        // Three Estrus now sit outside the exhaust pile, one more than the two put in hand.
        Assert.Equal(3, Piles.AllCards.Count(c => c is Estrus && c.Pile!.Type != PileType.Exhaust));
        Host.Play("Invitation_Accepted", 1);
        Assert.True(enemy.IsDead);
    }

    [Fact]
    public void UpgradedMasturbationTurnsStatusCardsInTheDrawPileIntoUpgradedTingles()
    {
        Start();
        Put("Dazed", PileType.Draw);
        Put("Estrus", PileType.Draw);
        Put("Dazed", PileType.Draw);
        Host.Play(Upgraded("Masturbation"));
        Assert.Equal(2, Piles.DrawPile.Cards.Count(c => c is Tingle { IsUpgraded: true }));
        // The two Dazed became upgraded Tingles, while the Estrus stayed as it was.
        Assert.Equal((0, 1), (Count<MegaCrit.Sts2.Core.Models.Cards.Dazed>(Piles.DrawPile), Count<Estrus>(Piles.DrawPile)));
    }

    [Fact]
    public void UpgradedPoorBirthCanalAddsAFreshFamiliarAndDrainsAllEnergy()
    {
        Start();
        Host.Play(Upgraded("Poor_Birth_Canal"));
        Assert.Equal((0, 1), (Energy, Count<Fresh_Familiar>(Piles.DrawPile)));
    }

    [Fact]
    public void RepairOfTheCorpseBoneTakesAChosenExhaustedCardButNoCopyOfItself()
    {
        Start();
        var cards = Host.Hand("Repair_Of_The_Corpse_Bone", "BrinovikBlock", "Repair_Of_The_Corpse_Bone");
        Host.Play(cards[0]);
        Host.Play(cards[1]);
        Host.Play(cards[2]);
        // LastOptions records the names offered. The first Repair is exhausted but not offered, so
        // only BrinovikBlock is.
        Assert.Equal(new[] { "BrinovikBlock" }, PlayerChoices.LastOptions);
        Assert.Equal(PileType.Hand, cards[1].Pile?.Type);
        Assert.Equal(PileType.Exhaust, cards[0].Pile?.Type);
    }

    [Fact]
    public void UpgradedSexChakraShufflesTwoEstrusGivesFourEnergyAndRetains()
    {
        Start();
        var card = Upgraded("Sex_Chakra");
        Assert.Contains(CardKeyword.Retain, card.Keywords);
        Host.Play(card);
        Assert.Equal((6, 2), (Energy, Count<Estrus>(Piles.DrawPile)));
    }

    [Fact]
    public void UpgradedShikigamiCreationAddsAnUpgradedShikigamiToHand()
    {
        Start();
        Host.Play(Upgraded("Shikigami_Creation"));
        Assert.True(Assert.Single(Piles.Hand.Cards.OfType<Shikigami_Of_Brinovik>()).IsUpgraded);
    }

    [Fact]
    public void ShikigamiMissileExhaustsTheChosenCardAndHitsAgainForAShikigami()
    {
        var enemy = Start();
        var cards = Host.Hand("Shikigami_Missile", "Shikigami_Of_Brinovik");
        // The assert below shows that index 5 picked the Shikigami, which ends exhausted while the
        // enemy drops by 20.
        Host.Choose(5);
        Host.Play(cards[0], 1);
        Assert.Equal((10, PileType.Exhaust), (enemy.CurrentHp, cards[1].Pile?.Type));
    }

    [Fact]
    public void UpgradedSlimySkinGivesTwoEnergyAndAnUpgradedCopyInDiscard()
    {
        Start();
        Host.Play(Upgraded("Slimy_Skin"));
        Assert.Equal(5, Energy);
        // Lust_God sends the played card to the exhaust pile, so the discard pile holds only the
        // new copy.
        Assert.True(Assert.Single(Piles.DiscardPile.Cards).IsUpgraded);
    }

    [Fact]
    public void UpgradedSmallReinforcementsShufflesThreeShikigami()
    {
        Start();
        Host.Play(Upgraded("Small_Reinforcements"));
        Assert.Equal(3, Count<Shikigami_Of_Brinovik>(Piles.DrawPile));
    }

    [Fact]
    public void TradeFetchesTheChosenDrawCardAndDiscardsACurse()
    {
        Start();
        Host.Hand("Trade");
        // Captured before the choice so the test can follow that exact card into the hand.
        var chosen = Piles.DrawPile.Cards[3];
        Host.Choose(3);
        Host.Play("Trade");
        Assert.Equal(PileType.Hand, chosen.Pile?.Type);
        // Trade itself is exhausted, so the curse is the only discard.
        Assert.IsType<Curse>(Assert.Single(Piles.DiscardPile.Cards));
    }

    [Fact]
    public void WitchAssociationInvitationAddsACurseToHandAndDrawsThree()
    {
        Start();
        Host.Hand("Witch_Association_Invitation");
        Host.Play("Witch_Association_Invitation");
        // Hand: 5 + Trade's card − played + Curse + 3 drawn = 9.
        Assert.Equal((9, 1), (Piles.Hand.Cards.Count, Count<Curse>(Piles.Hand)));
    }

    [Fact]
    public void EveryCardOfTheBasesJoinsTheCharactersPoolAndTokensStayOutOfCombatGeneration()
    {
        var pool = Host.StartRun("BrinovikCharacter").Character.CardPool.AllCards;
        // Every non-abstract CustomCardModel subclass in the mod's assembly must appear in the
        // pool exactly as often as there are such types.
        var types = typeof(Jackpot).Assembly.GetTypes().Where(t => !t.IsAbstract && t.IsSubclassOf(typeof(CustomCardModel))).ToList();
        Assert.Equal(types.Count, pool.Count(c => types.Contains(c.GetType())));
        Assert.All(pool.OfType<BrinovikTokenCard>(), c => Assert.False(c.CanBeGeneratedInCombat));
        Assert.Equal("res://assets/img/portrait/cards/FoxFire.png", ModelDb.Card<Fox_Fire>().PortraitPath);
    }

    [Fact]
    public void EveryBrinovikCardAndPowerGivesItsHoverTips()
    {
        Host.LoadMods();
        var models = ModelDb.All.Where(m => m.GetType().Assembly.GetName().Name == "Brinovik").ToList();
        // ToList forces each HoverTips sequence to run in full, so a failing tip throws here.
        foreach (var card in models.OfType<CardModel>()) Assert.NotNull(card.HoverTips.ToList());
        foreach (var power in models.OfType<PowerModel>()) Assert.NotNull(power.HoverTips.ToList());
        Assert.Contains(ModelDb.Card<Brinovik.BrinovikCode.Cards.Basic.Exorcism_Operation_Fox_Fire>().HoverTips, t => t.Title == "FOX_FIRE.title");
    }
}
