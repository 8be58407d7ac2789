// Replacement for the BaseLib mod framework: keeps each mod's config under its id, stored as one JSON file per mod.
namespace BaseLib.Config;

public static class ModConfigRegistry
{
    private static readonly Dictionary<string, SimpleModConfig> Configs = [];

    /// <summary>Folder of the saved configs; the host's user data folder, settable for tests.</summary>
    public static string Folder { get; set; } = Path.Combine(Path.GetTempPath(), "sts2-standin", "mod_configs");

    public static void Register(string modId, SimpleModConfig config)
    {
        var path = PathOf(modId);
        if (File.Exists(path)) config.LoadJson(File.ReadAllText(path));
        Configs[modId] = config;
    }

    public static SimpleModConfig? Get(string modId) => Configs.GetValueOrDefault(modId);

    /// <summary>Writes the mod's current values.</summary>
    public static void Save(string modId)
    {
        if (!Configs.TryGetValue(modId, out var config)) return;
        Directory.CreateDirectory(Folder);
        File.WriteAllText(PathOf(modId), config.ToJson().ToJsonString());
    }

    private static string PathOf(string modId) => Path.Combine(Folder, modId + ".json");
}
