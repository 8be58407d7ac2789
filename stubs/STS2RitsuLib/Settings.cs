// Replacement for the STS2RitsuLib mod framework: mod data stores (JSON files), settings value bindings and settings pages.
using System.Text.Json;
using MegaCrit.Sts2.Core.Localization;
using STS2RitsuLib.Data;
using STS2RitsuLib.Utils.Persistence;

namespace STS2RitsuLib.Utils.Persistence
{
    public enum SaveScope
    {
        /// <summary>Shared by every profile and save.</summary>
        Global,
    }
}

namespace STS2RitsuLib.Data
{
    /// <summary>A mod's data entries: each a JSON file loaded once (or created from its default) and saved on change.</summary>
    public class ModDataStore
    {
        private static readonly Dictionary<string, ModDataStore> ByMod = new();

        private readonly Dictionary<string, (string path, Type type, object value)> _entries = new();

        private ModDataStore(string modId) => ModId = modId;

        public string ModId { get; }

        /// <summary>Where global data files go.</summary>
        public static string RootDirectory { get; set; } = Path.Combine(AppContext.BaseDirectory, "user_data");

        public static ModDataStore For(string modId)
        {
            if (!ByMod.TryGetValue(modId, out var store)) ByMod[modId] = store = new ModDataStore(modId);
            return store;
        }

        public void Register<T>(string key, string fileName, SaveScope scope, Func<T> createDefault) where T : class
        {
            var path = Path.Combine(RootDirectory, ModId, fileName);
            var value = File.Exists(path) ? JsonSerializer.Deserialize<T>(File.ReadAllText(path)) ?? createDefault() : createDefault();
            _entries[key] = (path, typeof(T), value);
        }

        public bool IsRegistered(string key) => _entries.ContainsKey(key);

        public T Get<T>(string key) where T : class =>
            _entries.TryGetValue(key, out var entry) ? (T)entry.value : throw new KeyNotFoundException($"{ModId} has no data entry {key}.");

        public void Save(string key)
        {
            var (path, type, value) = _entries[key];
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            File.WriteAllText(path, JsonSerializer.Serialize(value, type));
        }
    }
}

namespace STS2RitsuLib.Settings
{
    /// <summary>One value of a stored data entry: read live from the entry, written through the setter and saved.</summary>
    public class ModSettingsValueBinding<TModel, TValue>(string modId, string dataKey, SaveScope scope,
        Func<TModel, TValue> getter, Action<TModel, TValue> setter) where TModel : class
    {
        public string ModId { get; } = modId;
        public string DataKey { get; } = dataKey;
        public SaveScope Scope { get; } = scope;

        public TValue Read() => getter(ModDataStore.For(ModId).Get<TModel>(DataKey));

        public void Write(TValue value)
        {
            var store = ModDataStore.For(ModId);
            setter(store.Get<TModel>(DataKey), value);
            store.Save(DataKey);
        }
    }

    /// <summary>Text from a localization table, or the fallback when the table lacks the key.</summary>
    public class ModSettingsText(string table, string key, string fallback)
    {
        public static ModSettingsText LocString(string table, string key, string fallback) => new(table, key, fallback);

        public string Resolve()
        {
            var text = new LocString(table, key);
            return text.Exists() ? text.GetFormattedText() : fallback;
        }

        public override string ToString() => Resolve();
    }

    [Flags]
    public enum ModSettingsHostSurface
    {
        MainMenu = 1,
        InGame = 2,
    }

    /// <summary>A settings entry: a toggle bound to a stored value, or a paragraph of text.</summary>
    public record ModSettingsEntry(string Id, ModSettingsText Text, Func<bool>? Read, Action<bool>? Write);

    public class ModSettingsSectionBuilder(string id)
    {
        public string Id { get; } = id;
        public ModSettingsText? Title { get; private set; }
        public List<ModSettingsEntry> Entries { get; } = [];

        public ModSettingsSectionBuilder WithTitle(ModSettingsText title)
        {
            Title = title;
            return this;
        }

        public ModSettingsSectionBuilder AddToggle<TModel>(string id, ModSettingsText label, ModSettingsValueBinding<TModel, bool> binding)
            where TModel : class
        {
            Entries.Add(new ModSettingsEntry(id, label, binding.Read, binding.Write));
            return this;
        }

        public ModSettingsSectionBuilder AddParagraph(string id, ModSettingsText text)
        {
            Entries.Add(new ModSettingsEntry(id, text, null, null));
            return this;
        }
    }

    public class ModSettingsPageBuilder(string modId)
    {
        public string ModId { get; } = modId;
        public ModSettingsText? Title { get; private set; }
        public ModSettingsText? ModDisplayName { get; private set; }
        public ModSettingsHostSurface Surfaces { get; private set; }
        public List<ModSettingsSectionBuilder> Sections { get; } = [];

        public ModSettingsPageBuilder WithTitle(ModSettingsText title)
        {
            Title = title;
            return this;
        }

        public ModSettingsPageBuilder WithModDisplayName(ModSettingsText name)
        {
            ModDisplayName = name;
            return this;
        }

        public ModSettingsPageBuilder WithVisibleOnHostSurfaces(ModSettingsHostSurface surfaces)
        {
            Surfaces = surfaces;
            return this;
        }

        public ModSettingsPageBuilder AddSection(string id, Func<ModSettingsSectionBuilder, ModSettingsSectionBuilder> build)
        {
            Sections.Add(build(new ModSettingsSectionBuilder(id)));
            return this;
        }

        /// <summary>The toggle with the id, if the page has one.</summary>
        public ModSettingsEntry? Toggle(string id) => Sections.SelectMany(s => s.Entries).FirstOrDefault(e => e.Id == id && e.Read != null);
    }
}
