// Stand-in for the host game: the model database, one canonical instance per model type (vanilla ones built in, mod ones registered).
using System.Reflection;

namespace MegaCrit.Sts2.Core.Models;

public static class ModelDb
{
    private static readonly Dictionary<Type, AbstractModel> ByType = new();
    private static readonly Dictionary<CardModel, CardPoolModel> CardPools = new();

    static ModelDb()
    {
        foreach (var type in typeof(ModelDb).Assembly.GetTypes())
        {
            if (type.IsAbstract || !typeof(AbstractModel).IsAssignableFrom(type) || type.GetConstructor(Type.EmptyTypes) == null)
                continue;
            Register((AbstractModel)Activator.CreateInstance(type)!);
        }
        foreach (var (type, model) in ByType.ToList())
        {
            if (model is CardModel card && type.GetCustomAttribute<VanillaPoolAttribute>() is { } pool)
                AddToPool(card, (CardPoolModel)ByType[pool.PoolType]);
        }
    }

    /// <summary>Registers the canonical instance of its type, optionally under a given id entry. Registering a type twice keeps the first.</summary>
    public static T Register<T>(T canonical, string? entry = null) where T : AbstractModel
    {
        if (ByType.TryGetValue(canonical.GetType(), out var existing)) return (T)existing;
        if (entry != null) canonical.Id = canonical.Id with { Entry = entry };
        ByType[canonical.GetType()] = canonical;
        Registered?.Invoke(canonical);
        return canonical;
    }

    /// <summary>Raised for each model registered.</summary>
    public static event Action<AbstractModel>? Registered;

    public static bool IsRegistered(Type type) => ByType.ContainsKey(type);

    public static AbstractModel Get(Type type) =>
        ByType.TryGetValue(type, out var model) ? model : throw new KeyNotFoundException($"{type.Name} is not in the model database.");

    /// <summary>The canonical instance of the type, registering a new one when the type has none yet.</summary>
    public static AbstractModel GetOrCreate(Type type) =>
        ByType.TryGetValue(type, out var model) ? model : Register((AbstractModel)Activator.CreateInstance(type, true)!);

    public static T Get<T>() where T : AbstractModel => (T)Get(typeof(T));

    public static T Card<T>() where T : CardModel => Get<T>();
    public static T Power<T>() where T : PowerModel => Get<T>();
    public static T Relic<T>() where T : RelicModel => Get<T>();
    public static T Potion<T>() where T : PotionModel => Get<T>();
    public static T Monster<T>() where T : MonsterModel => Get<T>();
    public static T Event<T>() where T : EventModel => Get<T>();
    public static T Character<T>() where T : CharacterModel => Get<T>();
    public static T CardPool<T>() where T : CardPoolModel => Get<T>();

    public static IEnumerable<AbstractModel> All => ByType.Values;
    public static IEnumerable<CardModel> AllCards => ByType.Values.OfType<CardModel>();
    public static IEnumerable<PowerModel> AllPowers => ByType.Values.OfType<PowerModel>();
    public static IEnumerable<RelicModel> AllRelics => ByType.Values.OfType<RelicModel>();
    public static IEnumerable<PotionModel> AllPotions => ByType.Values.OfType<PotionModel>();
    public static IEnumerable<MonsterModel> AllMonsters => ByType.Values.OfType<MonsterModel>();
    public static IEnumerable<EventModel> AllEvents => ByType.Values.OfType<EventModel>();
    public static IEnumerable<EncounterModel> AllEncounters => ByType.Values.OfType<EncounterModel>();
    public static IEnumerable<CharacterModel> AllCharacters => ByType.Values.OfType<CharacterModel>();

    /// <summary>The registered model whose class name is the given name (case-insensitive), if one is.</summary>
    public static AbstractModel? FindByName(string name) =>
        ByType.Values.FirstOrDefault(m => m.GetType().Name.Equals(name, StringComparison.OrdinalIgnoreCase));

    /// <summary>Puts a canonical card into a pool (and remembers the pool as the card's).</summary>
    public static void AddToPool(CardModel canonical, CardPoolModel pool)
    {
        pool.AddCard(canonical);
        CardPools.TryAdd(canonical, pool);
    }

    internal static CardPoolModel? PoolOf(CardModel card) => CardPools.GetValueOrDefault((CardModel)card.CanonicalInstance);
}

/// <summary>Names the pool of a built-in card.</summary>
[AttributeUsage(AttributeTargets.Class)]
internal sealed class VanillaPoolAttribute(Type poolType) : Attribute
{
    public Type PoolType { get; } = poolType;
}
