// Replacement for the STS2RitsuLib mod framework: mod-owned reward kinds, their base reward class and their JSON save form.
using System.Text.Json;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Rewards;

namespace STS2RitsuLib.Combat.Rewards;

/// <summary>A reward of a mod-owned kind; saved as its kind plus its own JSON payload.</summary>
public abstract class ModCustomReward(Player player) : Reward(player)
{
    public abstract RewardType ModRewardType { get; }

    public override RewardType RewardType => ModRewardType;

    /// <summary>The reward's own state to save (null for none).</summary>
    public virtual string? ToModRewardJson() => null;
}

/// <summary>A saved mod reward: its qualified kind id and its payload as JSON text.</summary>
public record ModRewardSave(string RewardId, string? PayloadJson);

/// <summary>A registered reward kind.</summary>
public record ModRewardRegistration(string RewardId, RewardType RewardType, Func<ModRewardSave, Player, string?, Reward?> Deserialize);

public class ModRewardRegistry
{
    private static readonly Dictionary<string, ModRewardRegistry> ByMod = new();

    /// <summary>Every registered kind, by its reward type.</summary>
    public static Dictionary<RewardType, ModRewardRegistration> Registrations { get; } = new();

    private ModRewardRegistry(string modId) => ModId = modId;

    public string ModId { get; }

    public static ModRewardRegistry For(string modId)
    {
        if (!ByMod.TryGetValue(modId, out var registry)) ByMod[modId] = registry = new ModRewardRegistry(modId);
        return registry;
    }

    /// <summary>Registers a kind; its RewardType is stable (from {modId}:{localId}), so saves keep meaning the same kind.</summary>
    public ModRewardRegistration RegisterOwned(string localId, Func<ModRewardSave, Player, string?, Reward?> deserialize)
    {
        var id = $"{ModId}:{localId}";
        var hash = 2166136261u;
        foreach (var c in id) hash = (hash ^ c) * 16777619u;
        var type = (RewardType)(1000 + (int)(hash % 1_000_000_000u));
        while (Registrations.TryGetValue(type, out var other) && other.RewardId != id) type++;
        return Registrations[type] = new ModRewardRegistration(id, type, deserialize);
    }

    /// <summary>Lets the host save mod rewards in their saved form and load them back.</summary>
    internal static void Install() =>
        MegaCrit.Sts2.Host.Host.RewardSaveHandlers.Add((reward => reward is ModCustomReward mod ? ToSaveJson(mod) : null, FromSaveJson));

    /// <summary>The saved form of a mod reward: its kind and its payload encoded as a JSON string.</summary>
    public static string ToSaveJson(ModCustomReward reward)
    {
        var payload = reward.ToModRewardJson();
        var save = new ModRewardSave(Registrations[reward.ModRewardType].RewardId,
            string.IsNullOrEmpty(payload) ? payload : JsonSerializer.Serialize(payload));
        return JsonSerializer.Serialize(save);
    }

    /// <summary>The reward a saved form describes, rebuilt by its kind's deserializer (null for an unknown kind).</summary>
    public static Reward? FromSaveJson(string json, Player player)
    {
        var save = JsonSerializer.Deserialize<ModRewardSave>(json);
        var registration = Registrations.Values.FirstOrDefault(r => r.RewardId == save?.RewardId);
        return registration?.Deserialize(save!, player, save!.PayloadJson);
    }
}
