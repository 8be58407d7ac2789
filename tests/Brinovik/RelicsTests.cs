/*
 * Tests Brinovik relics on fresh BrinovikCharacter runs. StartWith obtains a relic and returns it
 * typed, so counters such as DisplayAmount and IsUsedUp can be read. Piles exposes the player's
 * combat piles once a fight is under way. Tests then fight Nibbits, play cards, deal damage, or
 * visit shop and rest nodes before asserting. The run starts with Lust_God as its only relic,
 * which is why Host.Player.Relics[0] reads it in the damage counter test.
 */
using Brinovik.BrinovikCode.Cards;
using Brinovik.BrinovikCode.Cards.Token;
using Brinovik.BrinovikCode.Powers;
using Brinovik.BrinovikCode.Relic;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Cards;
using MegaCrit.Sts2.Core.Rewards;
using MegaCrit.Sts2.Core.Runs;
using MegaCrit.Sts2.Host;

namespace Tests;

public class RelicsTests
{
    /// <summary>
    /// The cast throws InvalidCastException if the obtained relic is not a T, so a relic name that
    /// does not match its class fails right here.
    /// </summary>
    private static T StartWith<T>(string relic) where T : RelicModel
    {
        Host.StartRun("BrinovikCharacter");
        return (T)Host.ObtainRelic(relic);
    }

    /// <summary>
    /// The null-forgiving read holds only while combat exists, and every use comes after
    /// Host.Fight.
    /// </summary>
    private static MegaCrit.Sts2.Core.Entities.Players.PlayerCombatState Piles => Host.Player.PlayerCombatState!;

    [Fact]
    public void EveryRelicJoinsTheCharactersRelicPool()
    {
        var pool = Host.StartRun("BrinovikCharacter").Character.RelicPool;
        // The names are sorted before joining, so pool order does not matter, but any relic added
        // or dropped breaks this nine-name string.
        Assert.Equal("Call_Help Combat_Gloves Lust_God Lust_God_UP Red_Headband Shikigami_Of_Crow Small_Bottle_Breeze Talisman Tarot_Card_Deck",
            string.Join(' ', pool.AllRelics.Select(r => r.GetType().Name).Order()));
    }

    [Fact]
    public void RedHeadbandPutsBraveryOnTopOnTheFirstTurnOnly()
    {
        StartWith<Red_Headband>("Red_Headband");
        Host.Fight("Nibbit");
        Assert.Contains(Piles.Hand.Cards, c => c is Bravery);
        Host.EndTurn();
        // Bravery is in hand on turn one, and after the turn there is still exactly one in all
        // piles, so the relic does not add a second copy.
        Assert.Single(Piles.AllCards, c => c is Bravery);
    }

    [Fact]
    public void ShikigamiOfCrowCursesEveryEnemyOnTheFirstTurnOnly()
    {
        StartWith<Shikigami_Of_Crow>("Shikigami_Of_Crow");
        var enemies = Host.Fight("Nibbit", "Nibbit").Enemies.ToList();
        Host.EndTurn();
        // Each Nibbit ends the first turn with 1 Curse_Power and 29 HP.
        Assert.All(enemies, e => Assert.Equal((1, 29), (e.GetPowerAmount<Curse_Power>(), e.CurrentHp)));
    }

    [Fact]
    public void TarotCardDeckAddsTheChosenOfThreeTarotsToTheHand()
    {
        StartWith<Tarot_Card_Deck>("Tarot_Card_Deck");
        // The choice is queued before Host.Fight because the relic asks for it as combat starts.
        Host.Choose(1);
        Host.Fight("Nibbit");
        Assert.Equal(3, PlayerChoices.LastOptions.Distinct().Count());
        var tarot = Assert.Single(Piles.Hand.Cards.OfType<TarotCard>());
        // LastOptions holds the three offered tarots as strings, and the tarot in hand must be the
        // one at the queued index 1.
        Assert.Equal(PlayerChoices.LastOptions[1], tarot.ToString());
    }

    [Fact]
    public void CombatGlovesReturnsAnExhaustedAttackToTheDrawPileEveryFifth()
    {
        var gloves = StartWith<Combat_Gloves>("Combat_Gloves");
        Host.Fight("Nibbit");
        Host.Hand("All_In", "BrinovikAttack", "BrinovikAttack");
        Host.Play("All_In");
        // The counter is 0, the draw pile holds 6 cards and 4 Attacks stay exhausted after All_In.
        Assert.Equal((0, 6, 4), (gloves.DisplayAmount, Piles.DrawPile.Cards.Count, Piles.ExhaustPile.Cards.Count(c => c.Type == CardType.Attack)));
    }

    [Fact]
    public void SmallBottleBreezeBlocksWhenAnAllysCardIsExhaustedNotAnOwnOne()
    {
        StartWith<Small_Bottle_Breeze>("Small_Bottle_Breeze");
        Host.AddPlayer("BrinovikCharacter");
        Host.Fight("Nibbit");
        // The ally's exhaust gives the first point of Block.
        Host.Damage(5, -1);
        Assert.Equal(1, Host.Player.Creature.Block);
        Host.Hand("BrinovikBlock");
        Host.Play("BrinovikBlock");
        // The player's own exhaust must add nothing from the relic, taking Block only from 1 to
        // the card's total of 6.
        Assert.Equal(6, Host.Player.Creature.Block);
    }

    [Fact]
    public void TalismanDrawsACardForEveryThirdCardLeavingTheExhaustPile()
    {
        var talisman = StartWith<Talisman>("Talisman");
        Host.Fight("Nibbit");
        Host.Damage(15);
        Host.Hand("Not_Die");
        Host.Play("Not_Die");
        // The hand holds 6 cards after Not_Die returns exhausted cards, and the counter is back at
        // 0 after triggering.
        Assert.Equal((6, 0), (Piles.Hand.Cards.Count, talisman.DisplayAmount));
    }

    [Fact]
    public void CallHelpPreventsOneDeathHealingAndAddingHelpCall()
    {
        var callHelp = StartWith<Call_Help>("Call_Help");
        Host.Fight("Nibbit");
        Host.SetHp(0);
        Assert.False(Host.Player.Creature.IsDead);
        Assert.Equal(2, Host.Player.Creature.CurrentHp);
        Assert.Contains(Piles.Hand.Cards, c => c is Help_Call);
        Assert.True(callHelp.IsUsedUp);
        Host.SetHp(0);
        // A second drop to 0 HP kills, because the relic is used up and prevents only one death.
        Assert.True(Host.Player.Creature.IsDead);
    }

    [Fact]
    public void LustGodUpgradesToLustGodUpWhichSkipsVanishedCardsAndExhaustsPer10Damage()
    {
        var player = Host.StartRun("BrinovikCharacter");
        var upgraded = Assert.IsType<Lust_God_UP>(Host.UpgradeRelic("Lust_God"));
        // UpgradeRelic replaces Lust_God, not adds to it, so the run still holds exactly one
        // relic.
        Assert.Same(upgraded, Assert.Single(player.Relics));
        Host.Fight("Nibbit");
        Host.Hand("Tingle");
        Host.Play("Tingle");
        Host.Damage(12);
        // The played Tingle is skipped by the upgraded relic. Then 12 damage exhausts 1 card at
        // one per 10, and the counter carries the remaining 2.
        Assert.Equal((1, 2), (Piles.ExhaustPile.Cards.Count, upgraded.DisplayAmount));
    }

    [Theory]
    [InlineData("TungstenRod", 5, 0, 4)]
    [InlineData("BeatingRemnant", 30, 4, 0)]
    public void LustGodCountsDamageAfterTungstenRodAndBeatingRemnant(string relic, int damage, int exhausted, int counter)
    {
        Host.StartRun("BrinovikCharacter");
        Host.ObtainRelic(relic);
        Host.Fight("Nibbit");
        Host.Damage(damage);
        // TungstenRod cuts the 5 damage to a counter of 4 with nothing exhausted. BeatingRemnant's
        // row must exhaust 4 cards and leave the counter at 0.
        Assert.Equal((exhausted, counter), (Piles.ExhaustPile.Cards.Count, Host.Player.Relics[0].DisplayAmount));
    }

    [Fact]
    public void LustGodRestSiteHealAddsACardRewardAndOneMoreWithRegalPillowLeavingLaterHealsTracked()
    {
        Host.StartRun("BrinovikCharacter");
        Host.ObtainRelic("RegalPillow");
        Host.Shop();
        // Only rewards added after this count are compared, so rewards from earlier nodes are
        // ignored.
        var before = Host.Run.PendingRewards.Count;
        Host.Rest("HEAL");
        Assert.Equal(2, Host.Run.PendingRewards.Skip(before).OfType<CardReward>().Count());
        Host.Heal(30);
        Host.Shop();
        // A plain Heal outside the rest site, followed by another Shop, must bring the total from
        // 2 to 4 card rewards.
        Assert.Equal(4, Host.Run.PendingRewards.Skip(before).OfType<CardReward>().Count());
    }

    [Theory]
    [InlineData(false, CardRarityOddsType.BossEncounter)]
    [InlineData(true, CardRarityOddsType.Elite)]
    public void PantographGivesAnExtraCardRewardAfterABossFight(bool upgraded, CardRarityOddsType odds)
    {
        Host.StartRun("BrinovikCharacter");
        if (upgraded) Host.UpgradeRelic("Lust_God");
        Host.ObtainRelic("Pantograph");
        Host.Shop();
        var before = Host.Run.PendingRewards.Count;
        Host.Fight("Boss", "Nibbit");
        Host.Damage(100, 1);
        // The first extra card reward's odds depend on whether Lust_God was upgraded, and the
        // boss's own reward must always come second.
        Assert.Equal([odds, CardRarityOddsType.BossEncounter],
            Host.Run.PendingRewards.Skip(before).OfType<CardReward>().Select(r => r.Options.RarityOdds));
    }
}
