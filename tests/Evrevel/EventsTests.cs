/*
 * Drives the EVREVEL events through their option trees and checks the final page, hp, gold, mana
 * and owned cards, relics and potions. Event starts an event, picks option indices in order and
 * cuts the page name out of the description key. Count sums deck cards, relics and potions by
 * exact type name. SetMana writes the Mlyw relic's max and stored mana directly. Successive Event
 * calls in one test share the run, so hp, gold, mana and owned items carry forward; events needing
 * the card pool run inside RunWithEpoch.
 */
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Relics;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Runs;
using MegaCrit.Sts2.Core.Unlocks;
using MegaCrit.Sts2.Host;

namespace Tests.Evrevel;

public class EventsTests
{
    /// <summary>
    /// Tests assume the player owns Mlyw; the event checks read and set its MaxMana and
    /// StoredCurrentMana.
    /// </summary>
    private static Mlyw Mlyw => Host.Player.GetRelic<Mlyw>()!;

    private static int Hp => Host.Player.Creature.CurrentHp;

    /// <summary>Starts the event and picks the options in turn; the page it ends on.</summary>
    private static string Event(string name, params int[] options)
    {
        var model = Host.StartEvent(name);
        foreach (var option in options) Host.ChooseOption(option);
        // Takes the text after ".pages." and drops ".description". For example, a key ending
        // ".pages.GOLD_GOT.description" gives GOLD_GOT, and nested pages keep their dot, as in
        // PHASE2.TAKE_SILVER_DAGGER.
        return model.Description!.Key.Split(".pages.")[1].Replace(".description", "");
    }

    /// <summary>How many deck cards, relics and potions of the type the player has.</summary>
    private static int Count(string type) =>
        Host.Player.Deck.Cards.Count(c => c.GetType().Name == type) + Host.Player.Relics.Count(r => r.GetType().Name == type)
        + Host.Player.Potions.Count(p => p.GetType().Name == type);

    /// <summary>
    /// Stored mana is set separately from the max, so a test can put it below or equal to the max.
    /// </summary>
    private static void SetMana(int max, int stored) => (Mlyw.MaxMana, Mlyw.StoredCurrentMana) = (max, stored);

    /// <summary>An EVREVEL run in a profile where the character epoch was won (by an Ironclad run), so its card pool is open.</summary>
    private static void RunWithEpoch(Action body)
    {
        // A fresh UnlockState starts the profile with nothing recorded, so the Ironclad run below
        // is what opens the epoch.
        UnlockState.Current = new UnlockState();
        // The finally block restores a fresh unlock state even if body fails an assertion, so
        // later tests do not see the opened pool.
        try
        {
            Host.StartRun("Ironclad");
            // Ending the Ironclad run before the EVREVEL run starts is the step that records the
            // epoch.
            RunManager.Instance.EndRun(false);
            Host.StartRun("EvrevelCharacter");
            body();
        }
        finally { UnlockState.Current = new UnlockState(); }
    }

    [Fact]
    public void EventsNeedAnEvrevelPlayerMostBeforeActFourAndTurnOtherCharactersAwayFromTheirDeepOptions()
    {
        Host.StartRun("Ironclad");
        // With only an Ironclad in the run, starting an EVREVEL event throws.
        Assert.Throws<InvalidOperationException>(() => Host.StartEvent("Xsdzs"));
        Host.AddPlayer("EvrevelCharacter");
        // Each pair names an event and the option index that leads deeper. For the Ironclad host
        // each one ends on the NOT_EVREVEL page.
        foreach (var (name, deep) in new[] { ("Ahjlb", 2), ("Mlcxjqsj", 1), ("Mlsgjt", 1), ("Mlgyjz", 1), ("Mlsmspa", 1), ("Xsdzs", 1), ("Mlsysy", 1), ("Mlxgyj", 1) })
            Assert.Equal("NOT_EVREVEL", Event(name, deep));
        // Turning away costs nothing: hp stays at 80 and no relic is gained.
        Assert.Equal((80, 0), (Hp, Host.Player.Relics.Count));
        // Index 3 is the fourth act. From there Xsdzs and Ahjlb can still start, but the other six
        // throw.
        Host.Run.CurrentActIndex = 3;
        Assert.Equal("SELL_MAP_END", Event("Xsdzs", 0));
        Assert.Equal("LEAVE", Event("Ahjlb", 0));
        foreach (var name in new[] { "Mlcxjqsj", "Mlsgjt", "Mlgyjz", "Mlsmspa", "Mlsysy", "Mlxgyj" })
            Assert.Throws<InvalidOperationException>(() => Host.StartEvent(name));
    }

    [Fact]
    public void AhjlbSellsADrinkForGoldAndPaysWorkWithGoldOrARelicThenManaOrACurse()
    {
        Host.StartRun("EvrevelCharacter");
        // Starting gold is too little for the drink, yet this refused visit already leaves
        // IsCgUnlocked(32) true.
        Assert.Equal("NOT_ENOUGH_GOLD", Event("Ahjlb", 1));
        Assert.True(Mlyw.IsCgUnlocked(32));
        Assert.Equal("GOLD_GOT", Event("Ahjlb", 2, 0));
        Assert.Equal("DRINK", Event("Ahjlb", 1));
        // After the work's gold and one drink, hp is 60, gold is 85 and one Mljbtt is owned.
        Assert.Equal((60, 85, 1), (Hp, Host.Player.Gold, Count("Mljbtt")));
        Assert.Equal("REGRET_ADDED", Event("Ahjlb", 2, 1, 1));
        // 21 stored mana pays for one mana payout but not a second. The second falls back to the
        // NOT_ENOUGH_MANA_ADD_REGRET page.
        SetMana(30, 21);
        Assert.Equal("MANA_USED", Event("Ahjlb", 2, 1, 0));
        Assert.Equal("NOT_ENOUGH_MANA_ADD_REGRET", Event("Ahjlb", 2, 1, 0));
        Assert.Equal((30, 1, 2, 3, 3), (Hp, Mlyw.StoredCurrentMana, Count("Mlsqsj01"), Count("Mltnlf"), Count("Mljbtt")));
        // At hp 10 the work option is refused and hp is left alone.
        Host.SetHp(10);
        Assert.Equal("NOT_ENOUGH_HP", Event("Ahjlb", 2));
        Assert.Equal(10, Hp);
    }

    [Fact]
    public void MlcxjqsjHealsOrTradesQuartersOfHpForAMushroomBasketsGoldAndMlcxjq()
    {
        Host.StartRun("EvrevelCharacter");
        // 50 damage from 70 leaves 20, and the heal option ends at 50.
        Host.Damage(50);
        Assert.Equal("HEAL_FINISH", Event("Mlcxjqsj", 0));
        Assert.Equal(50, Hp);
        // The trades lower hp from 50 to 15 after the first and to 7 after the next two.
        Assert.Equal("MLCXJQ_GOT", Event("Mlcxjqsj", 1, 1, 1));
        Assert.Equal((15, 1, 1), (Hp, Count("Mlmglz"), Count("Mlcxjq")));
        Assert.Equal("GOLD_GOT", Event("Mlcxjqsj", 1, 1, 0));
        Assert.Equal("BASKET_GOT_END", Event("Mlcxjqsj", 1, 0));
        Assert.Equal((7, 200, 3), (Hp, Host.Player.Gold, Count("Mlmglz")));
        // Baskets are queued as pending MushroomReward entries on the run; three are expected.
        Assert.Equal(3, Host.Run.PendingRewards.Count(r => r is EVREVEL.Scripts.Rewards.MushroomReward));
        Assert.True(Mlyw.IsCgUnlocked(30));
    }

    [Fact]
    public void MlsgjtGivesMlhtdgAndMaxHpOrARelicThatRemovesYqtxOrMltxCards()
    {
        Host.StartRun("EvrevelCharacter");
        // EAT_OFFERING raises max hp from 70 to 75 and adds one Mlhtdg.
        Assert.Equal("EAT_OFFERING", Event("Mlsgjt", 0));
        Assert.Equal((75, 1), (Host.Player.Creature.MaxHp, Count("Mlhtdg")));
        Assert.Equal("PHASE2.TAKE_SILVER_DAGGER", Event("Mlsgjt", 1, 0));
        Assert.Equal((1, 0, 1), (Count("Mlccss"), Count("Mlcyby"), Count("Mllz")));
        Assert.Equal("PHASE2.TOUCH_FLAME", Event("Mlsgjt", 1, 1));
        // The flame path's relic leaves no Mllz or Mldcjb in the deck, which then holds 8 cards.
        Assert.Equal((1, 0, 0, 8), (Count("Mlxxhy"), Count("Mllz"), Count("Mldcjb"), Host.Player.Deck.Cards.Count));
    }

    [Fact]
    public void MlgyjzGivesAPotionOrForManaASwordOrCursesOnTheWayToMlzzyd()
    {
        Host.StartRun("EvrevelCharacter");
        Assert.Equal("TAKE_AND_LEAVE", Event("Mlgyjz", 0));
        // The opening stored mana is too little; SetMana then gives 4 stored out of 10 max.
        Assert.Equal("NOT_ENOUGH_MANA", Event("Mlgyjz", 1));
        SetMana(10, 4);
        Assert.Equal("GOOD_SWORD_GOT", Event("Mlgyjz", 1, 0));
        // Each added index goes one phase deeper, and five picks end on CURSED_SWORD_GOT.
        Assert.Equal("FLEE_PHASE3", Event("Mlgyjz", 1, 1, 0));
        Assert.Equal("FLEE_PHASE4", Event("Mlgyjz", 1, 1, 1, 0));
        Assert.Equal("CURSED_SWORD_GOT", Event("Mlgyjz", 1, 1, 1, 1, 0));
        // At the end the player owns a GhostInAJar potion, Mlxtd and Mlzzyd, and all stored mana
        // is spent.
        Assert.Equal((1, 1, 1, 0), (Count("GhostInAJar"), Count("Mlxtd"), Count("Mlzzyd"), Mlyw.StoredCurrentMana));
        Assert.Equal((6, 1, 2), (Count("Mlcsyq2"), Count("Mlcsyq1"), Count("Mldjlx")));
        // Deck index 0 must be an upgraded Mldjlx.
        Assert.True(Host.Player.Deck.Cards[0] is EVREVEL.Scripts.Cards.Mldjlx { IsUpgraded: true });
    }

    [Fact]
    public async Task MlsmspaHealsFullySellsMlrhjAndLetsManaBeatTheCultistsOrJoinThem()
    {
        Host.StartRun("EvrevelCharacter");
        Host.Damage(40);
        Assert.Equal("FREE_SPA_FINISH", Event("Mlsmspa", 0));
        Assert.Equal(70, Hp);
        // Both cultist routes end on JOIN_CULTISTS, and together they leave 2 Mlcqmy, 4 Mlcsyq1
        // and 2 Mlsqsj02.
        Assert.Equal("JOIN_CULTISTS", Event("Mlsmspa", 1, 0, 0, 1));
        Assert.Equal("JOIN_CULTISTS", Event("Mlsmspa", 1, 1, 0));
        Assert.Equal((2, 4, 2), (Count("Mlcqmy"), Count("Mlcsyq1"), Count("Mlsqsj02")));
        // Gold is raised by 250 so the flower massage can be paid.
        await PlayerCmd.GainGold(250, Host.Player);
        Assert.Equal("FLOWER_MASSAGE_FINISH", Event("Mlsmspa", 1, 0));
        // Pairs each page name with its index, so pick i of the last choice maps to the expected
        // page. Mana is refilled to 15 before each pick because each pick spends it all.
        foreach (var pick in new[] { "TAKE_MLRHJ", "TAKE_MLCQMY", "TAKE_BOTH" }.Select((page, i) => (page, i)))
        {
            SetMana(15, 15);
            Assert.Equal(pick.page, Event("Mlsmspa", 1, 1, 0, pick.i));
        }
        // Gold ends at 50, and Mlcqmy goes from 2 to 4 through TAKE_MLCQMY and TAKE_BOTH.
        Assert.Equal((50, 0, 3, 4, 4), (Host.Player.Gold, Mlyw.StoredCurrentMana, Count("Mlrhj"), Count("Mlcqmy"), Count("Mlcsyq1")));
    }

    [Fact]
    public void XsdzsSellsTheMapOrTradesGoldManaAndCursesForTeaMaxManaRareCardsAndMlwxsj() => RunWithEpoch(() =>
    {
        Assert.Equal("PHASE3", Event("Xsdzs", 1, 1, 0));
        Assert.Equal("SELL_MAP_END", Event("Xsdzs", 0));
        Assert.Equal("DESTROY_END", Event("Xsdzs", 1, 1, 0, 0));
        // After selling the map and then destroying it: gold 183, max mana 25, stored mana 0, one
        // Mlsmlnj.
        Assert.Equal((183, 25, 0, 1), (Host.Player.Gold, Mlyw.MaxMana, Mlyw.StoredCurrentMana, Count("Mlsmlnj")));
        // Queues pick index 2 for a choice the next route raises.
        Host.Choose(2);
        Assert.Equal("STOP_END", Event("Xsdzs", 1, 2, 0, 1, 0));
        // 5 stored mana is what the final branch spends, leaving 0.
        Mlyw.StoredCurrentMana = 5;
        Assert.Equal("FINAL_END", Event("Xsdzs", 1, 2, 0, 1, 1, 0));
        Assert.Equal((2, 0, 4, 2, 1, 1), (Count("Mlsmlnj"), Mlyw.StoredCurrentMana, Count("Mlcsyq2"), Count("Mlcsyq1"), Count("Mlsqsj03"), Count("Mlwxsj")));
        // The two rare cards given arrive upgraded.
        Assert.Equal(2, Host.Player.Deck.Cards.Count(c => c is { Rarity: CardRarity.Rare, IsUpgraded: true }));
    });

    [Fact]
    public void MlsysyGrowsMaxHpOrGivesRareCardsAndQueueRelicsThenCostsManaOrAddsGoldCurseAndMlzzzbj() => RunWithEpoch(() =>
    {
        Assert.Equal("CAKE_EATEN", Event("Mlsysy", 0));
        // The cake raises max hp from 70 to 77.
        Assert.Equal(77, Host.Player.Creature.MaxHp);
        // Queues answers 1 and 3 for choices that the photo options raise.
        Host.Choose(1, 3);
        Assert.Equal("DAILY_PHOTO", Event("Mlsysy", 1, 0));
        Assert.Equal("BRITISH_PHOTO", Event("Mlsysy", 1, 1));
        Assert.Equal((2, 4), (Host.Player.Deck.Cards.Count(c => c.Rarity == CardRarity.Rare), Host.Player.Relics.Count));
        // With no stored mana the defeat option fails. With 20 set, the same option succeeds, and
        // 5 stored mana remains at the end.
        Assert.Equal("DEFEAT_FAIL", Event("Mlsysy", 1, 2, 0));
        SetMana(20, 20);
        Assert.Equal("DEFEAT_SUCCESS", Event("Mlsysy", 1, 2, 0));
        Assert.Equal("COMPROMISE", Event("Mlsysy", 1, 2, 1));
        Assert.Equal((8, 11, 5, 2, 2, 300), (Host.Player.Deck.Cards.Count(c => c.Rarity == CardRarity.Rare), Host.Player.Relics.Count,
            Mlyw.StoredCurrentMana, Count("Mlzzzbj"), Count("Mlsqsj01"), Host.Player.Gold));
        // Relics after the first two, except Mlzzzbj, must have a rarity whose name appears in the
        // string "Common Uncommon Rare".
        Assert.All(Host.Player.Relics.Skip(2).Where(r => r is not Mlzzzbj), r => Assert.Contains(r.Rarity.ToString(), "Common Uncommon Rare"));
    });

    [Fact]
    public void MlxgyjUpgradesTwoCardsOrForMaxManaLeadsToCursesCspyCardsOrForManaMlzssj() => RunWithEpoch(() =>
    {
        Assert.Equal("UPGRADE_FINISH", Event("Mlxgyj", 0));
        // Exactly two deck cards end up upgraded.
        Assert.Equal(2, Host.Player.Deck.Cards.Count(c => c.IsUpgraded));
        Assert.Equal("GOLD_GOT", Event("Mlxgyj", 1, 0));
        SetMana(15, 4);
        Assert.Equal("FLEE_PHASE3", Event("Mlxgyj", 1, 1, 0));
        Assert.Equal("ACCEPT_KNOWLEDGE", Event("Mlxgyj", 1, 1, 1, 0));
        // With 4 stored mana the deeper crystal option reports NOT_ENOUGH_MANA.
        Assert.Equal("NOT_ENOUGH_MANA", Event("Mlxgyj", 1, 1, 1, 1));
        Assert.Equal("NOT_ENOUGH_MAX_MANA", Event("Mlxgyj", 1, 1));
        // With 10 max and 10 stored the crystal can be closed. Max mana then ends at 5 and stored
        // mana at 0.
        SetMana(10, 10);
        Assert.Equal("CLOSE_CRYSTAL", Event("Mlxgyj", 1, 1, 1, 1, 0));
        Assert.Equal((150, 5, 0, 7, 1, 1, 1), (Host.Player.Gold, Mlyw.MaxMana, Mlyw.StoredCurrentMana, Count("Mlcsyq2"), Count("Mlcsyq1"), Count("Mlzssj"), Count("Mlsqsj02")));
        // Six deck cards carry the Cspy keyword and two are upgraded Mlmlsx.
        Assert.Equal((6, 2), (Host.Player.Deck.Cards.Count(c => c.Keywords.Contains(MyKeywords.Cspy)),
            Host.Player.Deck.Cards.Count(c => c is EVREVEL.Scripts.Cards.Mlmlsx { IsUpgraded: true })));
    });
}
