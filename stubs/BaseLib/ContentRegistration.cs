// Replacement for the BaseLib mod framework: registers each loaded mod's content into the host's model database and pools.
using System.Reflection;
using BaseLib.Abstracts;
using BaseLib.Utils;
using MegaCrit.Sts2.Core.Modding;
using MegaCrit.Sts2.Core.Models;

namespace BaseLib;

/// <summary>
/// BaseLib is loaded as a mod before the mods that use it. It registers every concrete mod model (the
/// Custom* bases and other ICustomModel classes) of each mod assembly as it is loaded, before the mod's
/// own initializer, and puts each card (autoAdd) and relic into the pool its [Pool] names. Once per type.
/// It hands the host's ArchaicTooth the transcendence an ITranscendenceCard names.
/// </summary>
[ModInitializer(nameof(Initialize))]
public static class ContentRegistration
{
    private static readonly HashSet<Assembly> Registered = [];

    public static void Initialize()
    {
        MegaCrit.Sts2.Core.Models.Relics.ArchaicTooth.Transcendences.Add(card =>
            card is ITranscendenceCard transcendence ? transcendence.GetTranscendenceTransformedCard() : null);
        ModLoader.AssemblyLoaded += Register;
        foreach (var assembly in ModLoader.LoadedMods.ToList()) Register(assembly);
    }

    public static void Register(Assembly assembly)
    {
        if (!Registered.Add(assembly)) return;
        var types = assembly.GetTypes().Where(t => !t.IsAbstract && !t.ContainsGenericParameters &&
                                                   typeof(AbstractModel).IsAssignableFrom(t) &&
                                                   typeof(ICustomModel).IsAssignableFrom(t));
        foreach (var type in types)
        {
            var model = ModelDb.GetOrCreate(type);
            if (type.GetCustomAttribute<PoolAttribute>()?.PoolType is not { } poolType) continue;
            switch (model)
            {
                case CustomCardModel { AutoAdd: true } card:
                    ModelDb.AddToPool(card, (CardPoolModel)ModelDb.GetOrCreate(poolType));
                    break;
                case RelicModel relic:
                    ((RelicPoolModel)ModelDb.GetOrCreate(poolType)).AddRelic(relic);
                    break;
            }
        }
    }
}
