/*
 * Loads the mod and checks what it sets up: Harmony patches, model ids and the card pool, the mana
 * resource, reward ids, the settings page, the hand-outline rule and the mana_wheel attachment. It
 * also checks that losing an Ironclad run grants the character epoch. The other tests check what
 * an Evrevel run starts with, how starting cards pay energy and mana, and that mana gain is
 * capped. UnlockState is replaced before and after the Ironclad run so the epoch it grants does
 * not carry into other tests.
 */
using EVREVEL.Scripts;
using EVREVEL.Scripts.Cards;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Settings;
using HarmonyLib;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Runs;
using MegaCrit.Sts2.Core.Unlocks;
using MegaCrit.Sts2.Host;
using STS2RitsuLib;
using STS2RitsuLib.Combat.Rewards;
using STS2RitsuLib.Combat.SecondaryResources;
using STS2RitsuLib.Scaffolding.Cards.HandOutline;
using STS2RitsuLib.Scaffolding.Godot.NodeAttachments;

namespace Tests.Evrevel;

public class StartTests
{
    [Fact]
    public void InitPatchesAndRegistersEverything()
    {
        Host.LoadMods();
        Assert.True(Harmony.HasAnyPatches("EVREVEL.Harmony"));
        // Card ids are prefixed with the mod and the model kind, as in EVREVEL_CARD_ for Mllz.
        Assert.Equal("EVREVEL_CARD_MLLZ", ModelDb.Card<Mllz>().Id.Entry);
        Assert.Contains(ModelDb.Card<Mllz>(), ModelDb.CardPool<EvrevelCardPool>().AllCards);
        Assert.Equal("EVREVEL_SECONDARY_RESOURCE_MANA", ManaConstants.FullId);
        Assert.Equal(0, SecondaryResourceRuntime.Definitions[ManaConstants.FullId].InitialAmount);
        Assert.Equal("EVREVEL:MLJLKCD_REWARD", ModRewardRegistry.Registrations[Entry.MljlkcdRewardType].RewardId);
        Assert.Equal("EVREVEL:MUSHROOM_REWARD", ModRewardRegistry.Registrations[Entry.MushroomRewardType].RewardId);
        // The enable_mljlboss toggle reads true by default, and unlock-all-CG is off.
        Assert.True(RitsuLibFramework.SettingsPages["EVREVEL"].Toggle("enable_mljlboss")!.Read!() && !EliteSettingsService.IsUnlockAllCgEnabled);
        Assert.Contains(typeof(Mlsmgt), ModCardHandOutlineRegistry.Rules.Keys);
        Assert.Contains(ModNodeAttachmentRegistry.Attachments, a => a.Key == "mana_wheel");
        UnlockState.Current = new UnlockState();
        Host.StartRun("Ironclad");
        RunManager.Instance.EndRun(false);
        Assert.Contains("EVREVEL_CHARACTER_EPOCH", UnlockState.Current.ObtainedEpochs);
        UnlockState.Current = new UnlockState();
    }

    [Fact]
    public void RunStartsWithDeckRelicsHpGoldAndNoMana()
    {
        var player = Host.StartRun("EvrevelCharacter");
        // The run starts with 70/70 HP, no gold and 0 mana.
        Assert.Equal((70, 70, 0, 0), (player.Creature.CurrentHp, player.Creature.MaxHp, player.Gold, SecondaryResourceCmd.Get(player, ManaConstants.FullId)));
        // The starting deck has 11 cards: four Mldj, four Mlfy, then Mllz, Mldcjb and Mlcyby.
        Assert.Equal("Mldj Mldj Mldj Mldj Mlfy Mlfy Mlfy Mlfy Mllz Mldcjb Mlcyby", string.Join(" ", player.Deck.Cards));
        Assert.Equal("Mfsnfz Mlyw", string.Join(" ", player.Relics.Select(r => r.GetType().Name)));
    }

    [Fact]
    public void StartingCardsPayEnergyAndMana()
    {
        Host.StartRun("EvrevelCharacter");
        var enemy = Host.Fight("Nibbit").Enemies[0];
        // Mana is 0 on the run but reads 3 once the fight begins.
        Assert.Contains("mana: 3", Host.Describe());
        Host.Hand("Mllz", "Mldcjb");
        // Mldcjb is refused for lack of the secondary resource. Mllz then plays, leaving 1 energy
        // and 0 mana, and brings the Nibbit down to 22 HP.
        Assert.Equal(UnplayableReason.NotEnoughSecondaryResource, Host.Play("Mldcjb"));
        Assert.Equal(UnplayableReason.None, Host.Play("Mllz"));
        Assert.Equal((1, 0, 22), (Host.Player.PlayerCombatState!.Energy, SecondaryResourceCmd.Get(Host.Player, ManaConstants.FullId), enemy.CurrentHp));
        Assert.Equal(UnplayableReason.None, Host.Play("Mldj", 1));
        // Mldj spends the last energy and deals 6 damage, taking the Nibbit from 22 to 16.
        Assert.Equal((0, 16), (Host.Player.PlayerCombatState!.Energy, enemy.CurrentHp));
    }

    [Fact]
    public async Task GainManaStopsAtTheEffectiveMax()
    {
        Host.StartRun("EvrevelCharacter");
        Host.Fight("Nibbit");
        await SecondaryResourceCmd.Set(Host.Player, ManaConstants.FullId, 8);
        // From 8 mana with an effective max of 10, gaining 5 adds only 2, and GainMana returns the
        // 2 actually added.
        Assert.Equal(2, await ManaConstants.GainMana(Host.Player, 5));
        Assert.Equal(10, SecondaryResourceCmd.Get(Host.Player, ManaConstants.FullId));
        // A null player or a zero amount adds nothing and returns 0.
        Assert.Equal((0, 0), (await ManaConstants.GainMana(null, 5), await ManaConstants.GainMana(Host.Player, 0)));
        Assert.Equal(10, SecondaryResourceCmd.Get(Host.Player, ManaConstants.FullId));
    }
}
