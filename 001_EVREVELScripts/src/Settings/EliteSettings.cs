/*
 * Holds two global boolean settings for the EVREVEL mod in one EliteSettings object saved to
 * elite_settings.json, and exposes them through value bindings and a settings page. Register
 * declares the data store entry with a factory for defaults. It then builds a page, visible from
 * the main menu and in game, with one section of two toggles, each followed by a description
 * paragraph. The toggles and the static Is… properties go through the same bindings, so the
 * properties read back what a toggle sets.
 */
using STS2RitsuLib;
using STS2RitsuLib.Data;
using STS2RitsuLib.Settings;
using STS2RitsuLib.Utils.Persistence;

namespace EVREVEL.Scripts.Settings
{
    public sealed class EliteSettings
    {
        /// <summary>
        /// Defaults to on, while UnlockAllCg defaults to off; these values apply whenever the
        /// registered factory creates a fresh object.
        /// </summary>
        public bool EnableMljlbossElite { get; set; } = true;
        public bool UnlockAllCg { get; set; } = false;
    }

    public static class EliteSettingsService
    {
        private const string DataKey = "elite_settings";
        private const string LocTable = "settings_ui";

        /// <summary>
        /// Both bindings use the same data key, so they get and set fields of one stored
        /// EliteSettings object.
        /// </summary>
        public static readonly ModSettingsValueBinding<EliteSettings, bool> EnableMljlbossBinding =
            new("EVREVEL", DataKey, SaveScope.Global,
                s => s.EnableMljlbossElite,
                (s, v) => s.EnableMljlbossElite = v);
        public static readonly ModSettingsValueBinding<EliteSettings, bool> UnlockAllCgBinding =
            new("EVREVEL", DataKey, SaveScope.Global,
                s => s.UnlockAllCg,
                (s, v) => s.UnlockAllCg = v);

        public static bool IsMljlbossEnabled => EnableMljlbossBinding.Read();
        public static bool IsUnlockAllCgEnabled => UnlockAllCgBinding.Read();

        /// <summary>
        /// Looks up the key in the settings_ui table, falling back to the given English text.
        /// </summary>
        private static ModSettingsText T(string key, string fallback)
            => ModSettingsText.LocString(LocTable, key, fallback);

        public static void Register()
        {
            ModDataStore.For("EVREVEL")
                .Register<EliteSettings>(DataKey, "elite_settings.json",
                    SaveScope.Global, () => new EliteSettings());

            RitsuLibFramework.RegisterModSettings("EVREVEL", page => page
                .WithTitle(T("EVREVEL_SETTINGS_MOD_NAME.title", "Empty Nest Little Merlin"))
                .WithModDisplayName(T("EVREVEL_SETTINGS_MOD_NAME.title", "Empty Nest Little Merlin"))
                .WithVisibleOnHostSurfaces(ModSettingsHostSurface.MainMenu | ModSettingsHostSurface.InGame)
                .AddSection("elite_section", section => section
                    .WithTitle(T("EVREVEL_SETTINGS_SECTION_ELITE.title", "Elite Encounter Settings"))
                    .AddToggle("enable_mljlboss",
                        T("EVREVEL_SETTINGS_ENABLE_MLJLBOSS.title", "Enable Dumpling Dragon Elite"),
                        binding: EnableMljlbossBinding)
                    .AddParagraph("enable_mljlboss_desc",
                        T("EVREVEL_SETTINGS_ENABLE_MLJLBOSS.desc", "When disabled, the Dumpling Dragon elite encounter will not appear in Act 3"))
                    .AddToggle("unlock_all_cg",
                        T("EVREVEL_SETTINGS_UNLOCK_ALL_CG.title", "Unlock All CGs"),
                        binding: UnlockAllCgBinding)
                    .AddParagraph("unlock_all_cg_desc",
                        T("EVREVEL_SETTINGS_UNLOCK_ALL_CG.desc", "When enabled, all CGs will be unlocked at the start of a run"))));
        }
    }
}
