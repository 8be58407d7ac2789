/*
 * Tests for EVREVEL relics, each obtained with Host.ObtainRelic in a fresh EvrevelCharacter run
 * and then exercised in fights, rests, rewards and right clicks. Helpers read mana, a power on a
 * target index (0 the player, 1 onward the enemies), the combat hand and a held relic. Tests that
 * depend on unlocks set a new UnlockState and obtain the character epoch, and they reset
 * UnlockState in a finally block so the global state does not carry into other tests. Many numbers
 * trace from the Nibbit's 30 HP, the player's 70 HP, the 3 starting mana and the 1 Mlyq each fight
 * starts with.
 */
using EVREVEL.Scripts;
using EVREVEL.Scripts.Cards;
using EVREVEL.Scripts.Monsters;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Relics;
using EVREVEL.Scripts.Rewards;
using EVREVEL.Scripts.Timeline;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Rewards;
using MegaCrit.Sts2.Core.Unlocks;
using MegaCrit.Sts2.Host;
using STS2RitsuLib.Combat.SecondaryResources;
using STS2RitsuLib.Ui.Toast;
using STS2RitsuLib.Unlocks;

namespace Tests.Evrevel;

public class RelicsTests
{
    private static int Mana => SecondaryResourceCmd.Get(Host.Player, ManaConstants.FullId);

    private static int Power<T>(int target = 0) where T : PowerModel => Host.Target(target)!.GetPowerAmount<T>();

    private static IReadOnlyList<CardModel> Hand => Host.Player.PlayerCombatState!.Hand.Cards;

    private static T Relic<T>() where T : RelicModel => Host.Player.GetRelic<T>()!;

    [Fact]
    public void CombatStartRelicsGiveMlgcjzPotionAndFreeCards()
    {
        UnlockState.Current = new UnlockState();
        UnlockRuntime.Obtain(typeof(EVREVELCharacterEpoch));
        Host.StartRun("EvrevelCharacter");
        foreach (var relic in new[] { "Mljzf", "Mlmmtt", "Mltnlf", "Mlwqjp", "Mlxhs" }) Host.ObtainRelic(relic);
        try { Host.Fight("Nibbit"); }
        finally { UnlockState.Current = new UnlockState(); }
        // The five relics give 5 Mlgcjz, 4 Mlyq and an Mlppsl potion at the fight start.
        Assert.Equal((5, 4), (Power<Mlgcjz>(), Power<Mlyq>()));
        Assert.Equal("Mlppsl", string.Join(" ", Host.Player.Potions));
        // One upgraded, free Mlyjgy, three other free Yqtx cards, and an upgraded Mlwqdj that
        // exhausts on top of the draw pile.
        Assert.Contains(Hand, c => c is Mlyjgy { IsUpgraded: true } && c.GetEnergyCostWithModifiers() == 0);
        Assert.Equal(3, Hand.Count(c => c.Keywords.Contains(EVREVEL.Scripts.Keywords.MyKeywords.Yqtx) && c.GetEnergyCostWithModifiers() == 0 && c is not Mlyjgy));
        Assert.True(Host.Player.PlayerCombatState!.DrawPile.Cards[0] is Mlwqdj { IsUpgraded: true } top && top.Keywords.Contains(CardKeyword.Exhaust));
        Host.EndTurn();
        // Mlyjgy leaves the hand at turn end, while Mlgcjz and Mlyq keep their amounts.
        Assert.DoesNotContain(Hand, c => c is Mlyjgy);
        Assert.Equal((5, 4), (Power<Mlgcjz>(), Power<Mlyq>()));
    }

    [Fact]
    public async Task DamageRelicsAddToTheirCardsAttacks()
    {
        Host.StartRun("EvrevelCharacter");
        foreach (var relic in new[] { "Mlxtd", "Mlzzyd", "Mlzssj" }) Host.ObtainRelic(relic);
        var enemies = Host.Fight("Nibbit", "Nibbit").Enemies.ToList();
        var choice = (Mlwb06)Host.Combat.CreateCard(ModelDb.Card<Mlwb06>(), Host.Player);
        // Choosing Mlwb06 twice brings Mlsgsj's count to 2.
        await choice.OnChosen();
        await choice.OnChosen();
        Assert.Equal(2, Relic<Mlsgsj>().DisplayAmount);
        Host.Hand("Mldj", "Mlmlsx");
        Host.Play("Mldj", 1);
        Assert.Equal(30 - 6 - 5 - 7 - 2, enemies[0].CurrentHp);
        Host.Play("Mlmlsx", 2);
        // Mlmlsx aimed at the second Nibbit also kills the first, which was at 10, and takes 15
        // from the second.
        Assert.Equal((true, 30 - 15), (enemies[0].IsDead, enemies[1].CurrentHp));
    }

    [Fact]
    public void MlzzydHealsOnMllxnlAppliedAndOnDeath()
    {
        Host.StartRun("EvrevelCharacter");
        Host.ObtainRelic("Mlzzyd");
        Host.Fight("Nibbit");
        Host.SetHp(50);
        Host.ApplyPower("Mllxnl", 2, 1);
        // From 50 HP, 2 Mllxnl heals 2 and the Nibbit's death heals 7 more.
        Assert.Equal(52, Host.Player.Creature.CurrentHp);
        Host.Damage(100, 1);
        Assert.Equal(59, Host.Player.Creature.CurrentHp);
    }

    [Fact]
    public void StanceRelicsGiveManaMlxhtzAndBlockAndLabelTheirIcons()
    {
        Host.StartRun("EvrevelCharacter");
        Host.ObtainRelic("Mfsnfzsj");
        Host.ObtainRelic("Mfsnfzsjfy");
        Host.Fight("Nibbit");
        // With both stance relics the fight starts with 6 mana, 2 Mlxhtz and 6 block, and the icon
        // labels read 10 and 6.
        Assert.Equal((6, 2, 6), (Mana, Power<Mlxhtz>(), Host.Player.Creature.Block));
        var labels = Relic<Mfsnfz>().GetRelicExtraIconAmountLabelSpecs();
        Assert.Equal("10 6", string.Join(" ", labels.Select(l => l.Text)));

        // A second run without those relics plays Mlywcs. After the turn, mana and block are 3 and
        // Mfsnfzfy's labels read 10 and 3.
        Host.StartRun("EvrevelCharacter");
        Host.Fight("Nibbit");
        Host.Hand("Mlywcs");
        Host.Play("Mlywcs");
        Host.EndTurn();
        Assert.Equal((3, 3), (Mana, Host.Player.Creature.Block));
        Assert.Equal("10 3", string.Join(" ", Relic<Mfsnfzfy>().GetRelicExtraIconAmountLabelSpecs().Select(l => l.Text)));
    }

    [Fact]
    public async Task MlxxhyKeepsMltxAndMlflCardsFromAutoPlayAndMarksEnemiesPerCardPlayed()
    {
        Host.StartRun("EvrevelCharacter");
        Host.ObtainRelic("Mlxxhy");
        Host.Fight("Nibbit");
        var mldj = Host.Hand("Mldj", "Mlfy")[0];
        // The auto-play of Mldj is refused and the card stays in hand. Normal plays of Mldj and
        // Mlfy both go through, and each adds one mark to the Nibbit.
        await CardCmd.AutoPlay(new ThrowingPlayerChoiceContext(), mldj, Host.Target(1));
        Assert.Contains(mldj, Hand);
        Assert.Equal(UnplayableReason.None, Host.Play("Mldj", 1));
        Assert.Equal(UnplayableReason.None, Host.Play("Mlfy"));
        Assert.Equal(2, Power<Mlmd>(1));
    }

    [Fact]
    public void MlcqmyDoublesEveryMlyqGain()
    {
        Host.StartRun("EvrevelCharacter");
        Host.ObtainRelic("Mlcqmy");
        Host.Fight("Nibbit");
        Assert.Equal(2, Power<Mlyq>()); // Mlyw's +1 on entering the fight, doubled
        Host.ApplyPower("Mlyq", 3);
        // The 3 gained is doubled to 6, making 8; a loss of 1 is not doubled, leaving 7.
        Assert.Equal(8, Power<Mlyq>());
        Host.ApplyPower("Mlyq", -1);
        Assert.Equal(7, Power<Mlyq>());
    }

    [Fact]
    public async Task MlbxzjMakesMlcsyq2FreeAndPlayingItLowersMlyq()
    {
        Host.StartRun("EvrevelCharacter");
        Host.ObtainRelic("Mlbxzj");
        Host.Fight("Nibbit");
        // The starting 1 plus 4 makes 5, and playing the drawn Mlcsyq2 lowers it to 4.
        Host.ApplyPower("Mlyq", 4);
        var ctx = new ThrowingPlayerChoiceContext();
        var drawn = Host.Combat.CreateCard(ModelDb.Card<Mlcsyq2>(), Host.Player);
        // The card is put on top and drawn so the draw path applies the discount; the copy
        // discarded later still costs 0 after the turn.
        await CardPileCmd.AddGeneratedCardToCombat(drawn, PileType.Draw, Host.Player, CardPilePosition.Top);
        await CardPileCmd.Draw(ctx, 1, Host.Player);
        Assert.Equal(0, drawn.GetEnergyCostWithModifiers());
        Host.Play(drawn);
        Assert.Equal(4, Power<Mlyq>());
        var discarded = Host.Hand("Mlcsyq2")[0];
        await CardCmd.Discard(ctx, discarded);
        Host.EndTurn();
        Assert.Equal(0, discarded.GetEnergyCostWithModifiers());
    }

    [Fact]
    public async Task MlccssCostsAnEnergyAndRewardsExhaustedCurseTokens()
    {
        Host.StartRun("EvrevelCharacter");
        Host.ObtainRelic("Mlccss");
        Host.Fight("Nibbit");
        Host.SetHp(50);
        // Holding Mlccss lowers max energy to 2.
        Assert.Equal(2, Host.Player.PlayerCombatState!.MaxEnergy);
        var curse = Hand.First(c => c is Mlcs01);
        await CardCmd.Exhaust(new ThrowingPlayerChoiceContext(), curse);
        // Exhausting one Mlcs01 gives a count of 1, 1 HP, 2 block and 3 mana, taking mana to 6.
        Assert.Equal((1, 51, 2, 6), (Relic<Mlccss>().DisplayAmount, Host.Player.Creature.CurrentHp, Host.Player.Creature.Block, Mana));
        // Setting the stacks to 50 before the turn ends brings max energy back to 3.
        Relic<Mlccss>().EVREVEL_Stacks = 50;
        Host.EndTurn();
        Assert.Equal(3, Host.Player.PlayerCombatState!.MaxEnergy);
    }

    [Fact]
    public void MlcxjqCountsVictoriesAddsMushroomsAndSpendsACountOnRightClick()
    {
        Host.StartRun("EvrevelCharacter");
        var relic = (Mlcxjq)Host.ObtainRelic("Mlcxjq");
        Host.Fight("Nibbit");
        Host.Damage(100, 1);
        // Killing the Nibbit counts one victory and adds a MushroomReward.
        Assert.Equal(1, relic.DisplayAmount);
        Assert.Contains(Host.Run.PendingRewards, r => r is MushroomReward);
        Assert.True(Host.RightClickRelic("Mlcxjq"));
        Assert.Equal(0, relic.DisplayAmount);
        // A right click spends the count and shows a message toast. With no count left it shows
        // the info toast and the count stays at 0; RitsuToastService.Shown is read from its last
        // entry.
        Assert.StartsWith("EVREVEL_RELIC_MLCXJQ_MESSAGE_", RitsuToastService.Shown[^1].CustomText);
        Host.RightClickRelic("Mlcxjq");
        Assert.Equal((0, "EVREVEL_RELIC_MLCXJQ_INFO_BODY"), (relic.DisplayAmount, RitsuToastService.Shown[^1].CustomText));
    }

    [Fact]
    public void MlhtdgDodgesAHitAndGivesMaxHpOncePerRestSite()
    {
        Host.StartRun("EvrevelCharacter");
        var relic = (Mlhtdg)Host.ObtainRelic("Mlhtdg");
        Host.Fight("Nibbit");
        Host.EndTurn();
        // The first enemy hit is dodged, leaving 70 HP, and the second lands, leaving 64.
        Assert.Equal(70, Host.Player.Creature.CurrentHp);
        Host.EndTurn();
        Assert.Equal(64, Host.Player.Creature.CurrentHp);
        // Right clicks fail in combat and work once per rest. The first adds 7 max HP (70 to 77)
        // and shows 9, and after the next rest the click adds those 9 (86) and shows 11.
        Assert.False(Host.RightClickRelic("Mlhtdg"));
        Host.Damage(100, 1);
        Host.Rest();
        Assert.True(Host.RightClickRelic("Mlhtdg"));
        Assert.False(Host.RightClickRelic("Mlhtdg"));
        Assert.Equal((77, 9), (Host.Player.Creature.MaxHp, relic.DisplayAmount));
        Host.Rest();
        Assert.True(Host.RightClickRelic("Mlhtdg"));
        Assert.Equal((86, 11), (Host.Player.Creature.MaxHp, relic.DisplayAmount));
    }

    [Fact]
    public void MljlkcdSummonsAFoodMinionEachTurnUpToFour()
    {
        Host.StartRun("EvrevelCharacter");
        Host.ObtainRelic("Mljlkcd");
        var combat = Host.Fight("Nibbit");
        // Counts enemies that are any of the four food monsters.
        static int Food() => Host.Combat.Enemies.Count(e => e.Monster is Cola or Fries or Hamburger or SpicyWings);
        Assert.Equal(1, Food());
        for (var turn = 0; turn < 4; turn++) Host.EndTurn();
        // There is one food at the fight start, and after four turns there are 4, not 5.
        Assert.Equal(4, Food());
    }

    [Fact]
    public void MlmfsGivesSevenManaEveryFifthMltxCard()
    {
        Host.StartRun("EvrevelCharacter");
        var relic = (Mlmfs)Host.ObtainRelic("Mlmfs");
        Host.Fight("Nibbit");
        // Set to 4 so that the next counted card is the fifth.
        relic.EVREVEL_CardsPlayed = 4;
        Host.Hand("Mlfy", "Mllz");
        Host.Play("Mlfy");
        // Mlfy is not counted, so the count stays at 4.
        Assert.Equal(4, relic.DisplayAmount);
        Host.Play("Mllz", 1);
        // 3 + 7 mana: Mllz pays 3, then 3 for each of the two extra hits it can afford.
        Assert.Equal((0, 1), (relic.DisplayAmount, Mana));
    }

    [Fact]
    public void MlmglzAddsPotionSlotsAndMushrooms()
    {
        Host.StartRun("EvrevelCharacter");
        Host.ObtainRelic("Mlmglz");
        // Mlmglz raises the slots to six and adds three Ml potions.
        Assert.Equal(6, Host.Player.MaxPotionCount);
        Assert.Equal(3, Host.Player.Potions.Count(p => p.GetType().Name.StartsWith("Ml")));
    }

    [Fact]
    public void MlmlmpHealsAndGivesManaForMljy()
    {
        Host.StartRun("EvrevelCharacter");
        Host.ObtainRelic("Mlmlmp");
        Host.Fight("Nibbit");
        Host.SetHp(50);
        Host.Hand("Mljy");
        Host.Play("Mljy");
        // Mljy with Mlmlmp takes HP from 50 to 54, mana from 3 to 6, and leaves Mlyq at 2.
        Assert.Equal((54, 6, 2), (Host.Player.Creature.CurrentHp, Mana, Power<Mlyq>()));
    }

    [Fact]
    public void MlrhjSparesTheCurseTokensTurnEndDebuff()
    {
        Host.StartRun("EvrevelCharacter");
        Host.ObtainRelic("Mlrhj");
        Host.Fight("Nibbit");
        Host.Hand("Mlcs04", "Mlfy");
        Host.Play("Mlfy");
        Host.EndTurn();
        // Mlcs04 would halve the 5 block before the enemy's 6 damage; its Mlyq still comes.
        Assert.Equal((69, 3), (Host.Player.Creature.CurrentHp, Power<Mlyq>()));
    }

    [Fact]
    public void MlsmlnjMakesMlcsyq1HitEveryEnemyTwiceAsOften()
    {
        Host.StartRun("EvrevelCharacter");
        Host.ObtainRelic("Mlsmlnj");
        var enemies = Host.Fight("Nibbit", "Nibbit").Enemies.ToList();
        // The starting 1 plus 14 makes 15 Mlyq before Mlcsyq1 is played. It kills both Nibbits and
        // leaves Mlyw storing 6 Mlnl1 and 0 mana.
        Host.ApplyPower("Mlyq", 14);
        Host.Hand("Mlcsyq1");
        Host.Play("Mlcsyq1");
        Assert.True(enemies.All(e => e.IsDead));
        Assert.Equal((6, 0), (Relic<Mlyw>().EVREVEL_StoredMlnl1, Relic<Mlyw>().StoredCurrentMana));
    }

    [Fact]
    public void MlwxsjLiftsTheUpgradeLimitOfOwnedAndNewCards()
    {
        UnlockState.Current = new UnlockState();
        UnlockRuntime.Obtain(typeof(EVREVELCharacterEpoch));
        try
        {
            Host.StartRun("EvrevelCharacter");
            Host.ObtainRelic("Mlwxsj");
            Host.Upgrade("Mldj");
            Assert.Equal(2, Host.Upgrade("Mldj").UpgradeLevel);
            Host.Fight("Nibbit");
            Host.Damage(100, 1);
            // The card reward and the shop together offer 8 cards, each with the raised upgrade
            // limit of 999.
            var offered = Host.Run.PendingRewards.OfType<CardReward>().Single().Cards.Concat(Host.Shop()).Select(c => c.Card).ToList();
            Assert.Equal(8, offered.Count);
            Assert.All(offered, c => Assert.Equal(999, c.MaxUpgradeLevel));
        }
        finally
        {
            UnlockState.Current = new UnlockState();
        }
    }

    [Fact]
    public void MarkerRelicsChangeTheirCards()
    {
        Host.StartRun("EvrevelCharacter");
        Host.ObtainRelic("Csbhkz");
        Host.ObtainRelic("Ysml");
        Host.ObtainRelic("Mlgyez");
        Host.Fight("Nibbit");
        Host.Hand("Mlsx", "Cszz");
        Host.ApplyPower("Mlsxnl", 4, 1);
        // The expected exhaust pile holds the first five hand cards and then Mlsx, in that order.
        var chosen = Hand.Take(5).Append(Hand.First(c => c is Mlsx)).ToList();
        // Queued picks: index 1 for the first prompt, then 0 to 4 for the second.
        Host.Choose(1);
        Host.Choose(0, 1, 2, 3, 4);
        Host.Play("Mlsx", 1);
        Assert.Equal(chosen, Host.Player.PlayerCombatState!.ExhaustPile.Cards);
        Host.Play("Cszz");
        // Cszz brings mana to 5.
        Assert.Equal(5, Mana);
        Host.ApplyPower("Mlszxx", 3);
        Host.EndTurn();
        // With Mlszxx applied, the turn ends with the player at 70 HP and 4 energy.
        Assert.Equal((70, 4), (Host.Player.Creature.CurrentHp, Host.Player.PlayerCombatState!.Energy));
    }

    [Fact]
    public void MlzzzbjSwapsAnAttackForAHarassmentMoveOnce()
    {
        Host.StartRun("EvrevelCharacter");
        Host.ObtainRelic("Mlzzzbj");
        var enemy = Host.Fight("Nibbit").Enemies[0];
        // The relic replaces the Nibbit's first move with its own attack.
        Assert.Equal("MLZZZBJ_ATTACK_TYPE0", enemy.Monster!.NextMove!.Id);
        Host.EndTurn();
        // That move leaves the player at 70, raises Mlyq to 6 and adds an Mljy to the cards, and
        // the next move is TYPE1.
        Assert.Equal((70, 6), (Host.Player.Creature.CurrentHp, Power<Mlyq>()));
        Assert.Contains(Host.Player.PlayerCombatState!.AllCards, c => c is Mljy);
        Assert.Equal("MLZZZBJ_ATTACK_TYPE1", enemy.Monster!.NextMove!.Id);
        Host.EndTurn();
        Host.EndTurn();
        // 8 + 5 Mlyq reaches the climax (12): Mlcsyq1 plays itself, spending 10 and marking the enemy.
        Assert.Equal((3, 5, "ATTACK"), (Power<Mlyq>(), Power<Mlmd>(1), enemy.Monster!.NextMove!.Id));
    }
}
