/*
 * Drives an Evrevel run through the host to cover the rest site, two saved rewards and the setting
 * that controls the Mfmljl elite encounter. Reward tests save the pending rewards with
 * Host.ReloadRewards, then rebuild a reward from that JSON with ModRewardRegistry.FromSaveJson and
 * select it again. The settings test writes the toggle back to true in a finally block, so later
 * tests still get a populated encounter.
 */
using EVREVEL.Scripts.Potions;
using EVREVEL.Scripts.Relics;
using EVREVEL.Scripts.Rewards;
using EVREVEL.Scripts.Settings;
using MegaCrit.Sts2.Host;
using STS2RitsuLib.Combat.Rewards;
using STS2RitsuLib.Data;

namespace Tests.Evrevel;

public class RestRewardsSettingsTests
{
    [Fact]
    public void MlhdxxIsOfferedBesideRestAndSmithAndSpendsTheLargerHalfOfTheStoredManaKeepingMlnl1AtLeastOne()
    {
        Host.StartRun("EvrevelCharacter");
        var mlyw = Host.Player.GetRelic<Mlyw>()!;
        (mlyw.StoredCurrentMana, mlyw.EVREVEL_StoredMlnl1) = (7, 1);
        Assert.Equal(["HEAL", "SMITH", "MLHDXX"], Host.Rest("MLHDXX"));
        Assert.Equal((3, 1), (mlyw.StoredCurrentMana, mlyw.EVREVEL_StoredMlnl1));
    }

    [Fact]
    public async Task MushroomRewardFromTheForestKeepsItsPotionThroughSaveAndLoadAndAnUnknownOneLoadsAsMlgcmg()
    {
        Host.StartRun("EvrevelCharacter");
        Host.StartEvent("Mlcxjqsj");
        Host.ChooseOption(1);
        Assert.Contains("rewards: 0: MushroomReward", Host.Describe());
        var saved = Assert.Single(Host.ReloadRewards());
        Assert.True(Host.TakeReward());
        var potion = Assert.Single(Host.Player.Potions).GetType();
        Assert.Contains($"\\u0022{potion.FullName}\\u0022", saved);
        // If the potion name is swapped for an unknown one, the reward still loads and can be
        // selected, and it grants Mlgcmg as the second potion.
        Assert.True(await ModRewardRegistry.FromSaveJson(saved.Replace(potion.Name, "Nope"), Host.Player)!.Select());
        Assert.IsType<Mlgcmg>(Host.Player.Potions[1]);
    }

    [Fact]
    public async Task MljlkcdRewardFromTheDumplingDragonLoadsBackGivesTheRelicAndIsRefusedOnceItIsHeld()
    {
        Host.StartRun("EvrevelCharacter");
        Host.Fight("Mfmljl");
        Host.Damage(999, 1);
        Assert.Contains("MljlkcdReward", Host.Describe());
        var saved = Assert.Single(Host.ReloadRewards());
        // This reward saves no payload, so PayloadJson is null.
        Assert.Equal("{\"RewardId\":\"EVREVEL:MLJLKCD_REWARD\",\"PayloadJson\":null}", saved);
        Assert.True(Host.TakeReward(Host.Run.PendingRewards.FindIndex(r => r is MljlkcdReward)));
        Assert.NotNull(Host.Player.GetRelic<Mljlkcd>());
        // Once Mljlkcd is held, selecting the same reward rebuilt from JSON returns false, and the
        // player still holds exactly one copy.
        Assert.False(await ModRewardRegistry.FromSaveJson(saved, Host.Player)!.Select());
        Assert.Single(Host.Player.Relics, r => r is Mljlkcd);
    }

    [Fact]
    public void TheDumplingDragonSettingEmptiesItsEncounterAndIsKeptInTheSettingsFile()
    {
        var setting = Host.Settings["EVREVEL.enable_mljlboss"];
        // The write is persisted straight away to elite_settings.json under the mod data root, as
        // EnableMljlbossElite.
        setting.Write(false);
        try
        {
            Assert.Contains("\"EnableMljlbossElite\":false", File.ReadAllText(Path.Combine(ModDataStore.RootDirectory, "EVREVEL", "elite_settings.json")));
            // After Register runs on the written file, IsMljlbossEnabled reports false and the
            // Mfmljl encounter has no enemies.
            EliteSettingsService.Register();
            Assert.False(EliteSettingsService.IsMljlbossEnabled);
            Host.StartRun("EvrevelCharacter");
            Assert.Empty(Host.Fight("Mfmljl").Enemies);
        }
        finally { setting.Write(true); }
        // With the toggle restored, the encounter again holds a single enemy whose name starts
        // with Mljlboss.
        Assert.StartsWith("Mljlboss", Assert.Single(Host.Fight("Mfmljl").Enemies).ToString());
    }
}
