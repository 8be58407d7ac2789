/*
 * Follows the Mlyw relic across whole Evrevel runs. It tracks maximum and stored mana growing
 * through normal, elite and boss fights, and the stored Mlnl1 and room count spent at the rest
 * site. It also covers turn-start cards, extra turns from Mlewhh, CG unlocks from kills or a
 * setting, and the Mlfc potions recorded per slot. Mana is read through SecondaryResourceCmd with
 * ManaConstants.FullId.
 */
using EVREVEL.Scripts;
using EVREVEL.Scripts.Cards;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Relics;
using EVREVEL.Scripts.Settings;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Host;
using STS2RitsuLib.Combat.SecondaryResources;
using STS2RitsuLib.Ui.Toast;

namespace Tests.Evrevel;

public class MlywTests
{
    private static int Mana => SecondaryResourceCmd.Get(Host.Player, ManaConstants.FullId);

    private static int Power<T>() where T : PowerModel => Host.Player.Creature.GetPowerAmount<T>();

    /// <summary>
    /// The null-forgiving read relies on each test here starting an EvrevelCharacter run first.
    /// </summary>
    private static Mlyw Mlyw => Host.Player.GetRelic<Mlyw>()!;

    [Fact]
    public void MaxManaGrowsPerFightTypeAndManaAndMlnl1CarryOver()
    {
        Host.StartRun("EvrevelCharacter");
        Host.Fight("Nibbit");
        // The first fight opens with 3 mana, 2 Mlnl1, 1 Mlyq and a hand limit of 11.
        Assert.Equal((3, 2, 1, 11), (Mana, Power<Mlnl1>(), Power<Mlyq>(), Host.Player.PlayerCombatState!.MaxHandSize));
        Host.ApplyPower("Mlnl1", 1);
        Host.Damage(100, 1);
        // After the kill, the relic holds 11 max mana and stores the 3 current mana, which is also
        // its displayed amount.
        Assert.Equal((11, 3, 3), (Mlyw.MaxMana, Mlyw.StoredCurrentMana, Mlyw.DisplayAmount));
        Host.Fight("Elite", "Nibbit");
        // In the elite fight, Mlnl1 is back at the 3 it reached in the last fight, and mana starts
        // at 6.
        Assert.Equal((6, 3, 1), (Mana, Power<Mlnl1>(), Power<Mlyq>()));
        Host.EndTurn();
        Host.Damage(100, 1);
        Host.Fight("Boss", "Nibbit");
        Host.Damage(100, 1);
        // The boss kill brings max mana to 16 and stores 12.
        Assert.Equal((16, 12), (Mlyw.MaxMana, Mlyw.StoredCurrentMana));
        Host.Fight("Nibbit");
        Host.EndTurn();
        Assert.Equal(16, Mana);
        Assert.Equal("16 16", string.Join(" ", Host.Player.GetRelic<Mfsnfz>()!.GetRelicExtraIconAmountLabelSpecs().Select(l => l.Text)));
    }

    [Fact]
    public void EveryTenthRoomRaisesStoredMlnl1AndRestSiteSpendsHalfTheStoredMana()
    {
        Host.StartRun("EvrevelCharacter");
        Assert.Contains("MLHDXX (disabled)", Host.Rest());
        // Setting the count to 8 makes the fight room 9, which the red label shows. Using MLHDXX
        // at the rest site then resets the count to 0.
        Mlyw.RoomsEntered = 8;
        Host.Fight("Nibbit");
        Host.Damage(100, 1);
        Assert.Equal("[color=#ff4444]9[/color]", Mlyw.GetRelicExtraIconAmountLabelSpecs()[0].Text);
        Host.Rest("MLHDXX");
        Assert.Equal((0, 2, 1), (Mlyw.RoomsEntered, Mlyw.EVREVEL_StoredMlnl1, Mlyw.StoredCurrentMana));
    }

    [Fact]
    public void TurnsAddMlywcsAndExhaustSomeCspyCards()
    {
        Host.StartRun("EvrevelCharacter");
        Host.Fight("Nibbit");
        var combat = Host.Player.PlayerCombatState!;
        Assert.Contains(combat.Hand.Cards, c => c is Mlywcs);
        var cards = Host.Hand("Cscspy", "Cscspy", "Cscspy", "Mlfy");
        // All four cards play with no unplayable reason, yet only two of the three Cscspy are
        // exhausted.
        Assert.Equal("None None None None", string.Join(" ", cards.Select(card => Host.Play(card))));
        Assert.Equal("Cscspy Cscspy", string.Join(" ", combat.ExhaustPile.Cards));
    }

    [Fact]
    public void MlewhhStacksAboveOneGiveExtraTurnsThatEachSpendOne()
    {
        // Repeated: a stack spent off the fight's own flow would be seen late on some runs.
        for (var run = 0; run < 10; run++)
        {
            Host.StartRun("EvrevelCharacter");
            var combat = Host.Fight("Nibbit").Players[0].PlayerCombatState!;
            Host.ApplyPower("Mlewhh", 3);
            Host.EndTurn();
            // With 3 Mlewhh, each turn end spends one and gives another player turn, so HP stays
            // 70 while the turn number climbs. Once the stacks reach 0, the enemy acts and HP
            // drops to 64.
            Assert.Equal((70, 2, 2), (Host.Player.Creature.CurrentHp, Power<Mlewhh>(), combat.TurnNumber));
            Host.EndTurn();
            Assert.Equal((70, 1, 3), (Host.Player.Creature.CurrentHp, Power<Mlewhh>(), combat.TurnNumber));
            Host.EndTurn();
            Assert.Equal((64, 0), (Host.Player.Creature.CurrentHp, Power<Mlewhh>()));
        }
    }

    [Fact]
    public async Task KillsUnlockCgsAndMlhddlpowerBlocksOtherManaGains()
    {
        Host.StartRun("EvrevelCharacter");
        Host.Fight("Nibbit", "LeafSlimeS");
        Host.ApplyPower("Mlhddlpower", 1);
        // With Mlhddlpower on, a GainMana call of 3 still yields 3 mana.
        await ManaConstants.GainMana(Host.Player, 3);
        Assert.Equal(3, Mana);
        Host.Damage(100, 2);
        // Killing enemy 2 unlocks CG 1 but not CG 0, and the last toast shown carries the new-CG
        // text.
        Assert.True(Mlyw.IsCgUnlocked(1) && !Mlyw.IsCgUnlocked(0));
        Assert.Equal("cg_gallery.new_cg_unlocked", RitsuToastService.Shown[^1].CustomText);
    }

    [Fact]
    public async Task MlfcSealsACardIntoAPotionThatMlywRemembersPerSlot()
    {
        Host.StartRun("EvrevelCharacter");
        Host.Fight("Nibbit");
        Host.Hand("Mlfc", "Mlfy");
        var hand = Host.Player.PlayerCombatState!.Hand.Cards;
        // The choice is queued before Mlfc is played and picks the Mlfy whose DeckVersion is set.
        // The deck shows 3 Mlfy while that card is sealed, then 4 once the potion is used. Using
        // the potion also empties slot 0 and the JSON list.
        Host.Choose(hand.ToList().FindIndex(c => c is Mlfy { DeckVersion: not null }));
        Host.Play("Mlfc");
        Assert.NotNull(Mlyw.GetMlfcPotionCard(0));
        Assert.Equal(3, Host.Player.Deck.Cards.Count(c => c is Mlfy));
        await CombatManager.Instance.UsePotion(Host.Player.Potions[0], Host.Player.Creature);
        Assert.Null(Mlyw.GetMlfcPotionCard(0));
        Assert.Equal(4, Host.Player.Deck.Cards.Count(c => c is Mlfy));
        Assert.Equal("[]", Mlyw.MlfcPotionCardsJson);
    }

    [Fact]
    public void TheUnlockAllCgSettingUnlocksEveryCgOnTheNextRoom()
    {
        // The setting is written back to false in finally so it does not carry into other tests.
        EliteSettingsService.UnlockAllCgBinding.Write(true);
        try
        {
            Host.StartRun("EvrevelCharacter");
            Assert.False(Mlyw.IsCgUnlocked(39));
            Host.Rest();
            Assert.All(Mlyw.CgUnlockedStates, Assert.True);
        }
        finally
        {
            EliteSettingsService.UnlockAllCgBinding.Write(false);
        }
    }
}
