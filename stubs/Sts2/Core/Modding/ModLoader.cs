// Stand-in for the host game: the host's mod loading. Finds each assembly's [ModInitializer] class and calls its method.
using System.Reflection;

namespace MegaCrit.Sts2.Core.Modding;

public static class ModLoader
{
    private static readonly List<Assembly> Loaded = [];

    public static IReadOnlyList<Assembly> LoadedMods => Loaded;

    /// <summary>Loads each assembly once: calls the static method its [ModInitializer] names.</summary>
    public static void Load(params Assembly[] assemblies)
    {
        foreach (var assembly in assemblies)
        {
            if (Loaded.Contains(assembly)) continue;
            Loaded.Add(assembly);
            AssemblyLoaded?.Invoke(assembly);
            foreach (var type in assembly.GetTypes())
            {
                var attribute = type.GetCustomAttribute<ModInitializerAttribute>();
                if (attribute == null) continue;
                var method = type.GetMethod(attribute.InitializerMethod,
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)
                    ?? throw new MissingMethodException(type.FullName, attribute.InitializerMethod);
                method.Invoke(null, null);
                Initialized.Add($"{type.FullName}.{method.Name}");
            }
        }
    }

    /// <summary>The initializers called, as Type.Method.</summary>
    public static List<string> Initialized { get; } = [];

    /// <summary>Raised before an assembly's initializer runs (frameworks that register content on load listen here).</summary>
    public static event Action<Assembly>? AssemblyLoaded;
}
