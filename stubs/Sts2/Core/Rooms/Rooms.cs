// Stand-in for the host game: the rooms of a run (combat, event, rest site, merchant).
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Rewards;

namespace MegaCrit.Sts2.Core.Rooms;

public abstract class AbstractRoom
{
    public abstract RoomType RoomType { get; }

    public override string ToString() => GetType().Name;
}

public class CombatRoom(RoomType roomType, EncounterModel? encounter = null) : AbstractRoom
{
    public override RoomType RoomType { get; } = roomType;

    public EncounterModel? Encounter { get; } = encounter;

    internal readonly List<(Player player, Reward reward)> ExtraRewards = [];

    /// <summary>A reward added to this room's rewards for the player after the fight.</summary>
    public void AddExtraReward(Player player, Reward reward) => ExtraRewards.Add((player, reward));
}

public class EventRoom(EventModel eventModel) : AbstractRoom
{
    public override RoomType RoomType => RoomType.Event;

    public EventModel Event { get; } = eventModel;
}

public class RestSiteRoom : AbstractRoom
{
    public override RoomType RoomType => RoomType.RestSite;
}

public class MerchantRoom : AbstractRoom
{
    public override RoomType RoomType => RoomType.Shop;
}
