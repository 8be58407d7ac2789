/*
 * Fights the food monsters, the Mljlboss and the Mfmljl elite turn by turn. The tests record the
 * boss's next move id before each turn end and check HP, enemy counts, powers, intents and
 * rewards. StartInRoom shows the combat room, and Dispose clears NCombatRoom.Instance after each
 * test. Settings changed mid-test are restored in finally.
 */
using EVREVEL.Scripts.Cards;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Rewards;
using EVREVEL.Scripts.Settings;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Acts;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Rewards;
using MegaCrit.Sts2.Core.Rooms;
using MegaCrit.Sts2.Host;

namespace Tests.Evrevel;

/// <summary>The food monsters, the Mljlboss and its Mfmljl encounter, fought turn by turn.</summary>
public class MonstersTests : IDisposable
{
    private static Creature Me => Host.Player.Creature;
    private static Creature Boss => Host.Combat.Enemies[0];
    /// <summary>
    /// Boss is the first enemy, and reading Id fails if it has no monster or no next move.
    /// </summary>
    private static string Next => Boss.Monster!.NextMove!.Id;

    /// <summary>The Mfmljl fight in a shown combat room (the boss summons its food beside its own node).</summary>
    private static void StartInRoom()
    {
        Host.StartRun("EvrevelCharacter");
        Host.ShowRoom();
        Host.Fight("Mfmljl");
    }

    public void Dispose() => NCombatRoom.Instance = null;

    [Fact]
    public void MfmljlIsAGloryEliteWithTheBossAndItsEmptyRoomIsWonAtOnceWhenTheSettingIsOff()
    {
        Host.StartRun("EvrevelCharacter");
        Host.Fight("Mfmljl");
        Assert.Contains(ModelDb.Get<Glory>().Encounters, e => e is EVREVEL.Scripts.Encounters.Mfmljl);
        // The fight opens in an elite room, with a 500 max HP boss that has TodaysMenu and
        // SUMMON_4 as its first move.
        Assert.Equal((RoomType.Elite, 500, true, "SUMMON_4"), (Host.Combat.Room.RoomType, Boss.MaxHp, Boss.HasPower<TodaysMenu>(), Next));
        EliteSettingsService.EnableMljlbossBinding.Write(false);
        try
        {
            Host.StartRun("EvrevelCharacter");
            Host.Fight("Mfmljl");
            // With the setting off, the fight ends at once as a win, with a single 30-gold reward.
            Assert.Equal((true, 30), (CombatManager.Instance.LastOutcome, Host.Run.PendingRewards.OfType<GoldReward>().Single().Amount));
        }
        finally { EliteSettingsService.EnableMljlbossBinding.Write(true); }
    }

    [Theory]
    [InlineData("Cola", PileType.Discard)]
    [InlineData("Fries", PileType.Discard)]
    [InlineData("Hamburger", PileType.Discard)]
    [InlineData("SpicyWings", PileType.Draw)]
    public void FoodTemptsEachTurnWithAFoodTemptationInItsPile(string food, PileType pile)
    {
        Host.StartRun("EvrevelCharacter");
        Host.Fight(food);
        Assert.True(Boss.HasPower<Delicious>() && Boss.HasPower<MinionPower>());
        Host.EndTurn();
        // The pile depends on the food: Cola, Fries and Hamburger put FoodTemptation in the
        // discard pile, SpicyWings in the draw pile. After two turn ends there are 2 in all, and
        // the next move is TEMPT.
        Assert.Contains(pile.GetPile(Host.Player).Cards, c => c is FoodTemptation);
        Host.EndTurn();
        Assert.Equal(("TEMPT", 2), (Next, Host.Player.PlayerCombatState!.AllCards.Count(c => c is FoodTemptation)));
    }

    [Fact]
    public void MljlbossSummonsFourFoodThenAttacksLightHeavyAndSummonsAgain()
    {
        StartInRoom();
        var moves = new List<string>();
        for (var turn = 0; turn < 4; turn++)
        {
            moves.Add(Next);
            Host.EndTurn();
            if (turn == 0) Assert.Equal(4, Host.Combat.Enemies.Count(e => e.HasPower<Delicious>() && e.HasPower<MinionPower>()));
        }
        Assert.Equal(["SUMMON_4", "LIGHT_ATTACK", "HEAVY_ATTACK", "SUMMON"], moves);
        // After the four moves, the player is at 39 HP with five enemies up, and the next move is
        // LIGHT_ATTACK again.
        Assert.Equal((39, 5, "LIGHT_ATTACK"), (Me.CurrentHp, Host.Combat.Enemies.Count, Next));
    }

    [Fact]
    public void ClearingTheFoodBringsATripleStrikeThatSummonsTwoAndKillingTheBossEndsTheFightWithItsFood()
    {
        StartInRoom();
        Host.EndTurn();
        // Four hits of 15 on enemy slot 2 clear the food, and the boss's intent becomes
        // TRIPLE_STRIKE with a summon.
        for (var i = 0; i < 4; i++) Host.Damage(15, 2);
        Assert.Contains("intent TRIPLE_STRIKE(ATTACK 0x3, SUMMON)", Host.Describe());
        Host.EndTurn();
        // The strike leaves the player at 67 HP with three enemies. The 500 damage below equals
        // the boss's max HP and ends the fight as a win.
        Assert.Equal((67, 3, "LIGHT_ATTACK"), (Me.CurrentHp, Host.Combat.Enemies.Count, Next));
        Host.Damage(500, 1);
        Assert.True(CombatManager.Instance.LastOutcome);
    }

    [Fact]
    public void FullMakesFourGrowingFinalAttacksThenTheBossEscapesAndTheFightIsWon()
    {
        Host.StartRun("EvrevelCharacter");
        Host.Fight("Mljlboss");
        Host.ApplyPower("StrengthPower", -4, 1);
        Host.ApplyPower("JelHunger", 40, 1);
        var moves = new List<string>();
        // The cap of 6 moves stops the loop if the fight never ends.
        while (CombatManager.Instance.IsInProgress && moves.Count < 6)
        {
            moves.Add(Next);
            Host.EndTurn();
        }
        Assert.Equal(["FINAL_ATTACK", "FINAL_ATTACK", "FINAL_ATTACK", "FINAL_ATTACK", "ESCAPE_MOVE"], moves);
        // Four FINAL_ATTACKs leave the player at 22 HP, the escape still counts as a win, and no
        // MljlkcdReward is pending.
        Assert.Equal((22, true), (Me.CurrentHp, CombatManager.Instance.LastOutcome));
        Assert.DoesNotContain(Host.Run.PendingRewards, r => r is MljlkcdReward);
    }
}
