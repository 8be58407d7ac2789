// Stand-in for the host game: the profile's unlock state (which epochs are obtained) and the rules that lock models.
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Rooms;

namespace MegaCrit.Sts2.Core.Unlocks;

public class UnlockState
{
    /// <summary>The profile's unlock state, shared by every run.</summary>
    public static UnlockState Current { get; set; } = new();

    public HashSet<string> ObtainedEpochs { get; } = [];

    /// <summary>Fights won over the finished runs, by the character played and the room type (the profile's stats).</summary>
    public Dictionary<(Type character, RoomType room), int> FightsWon { get; } = new();

    /// <summary>Rules a framework adds: each says whether the model is unlocked for this state.</summary>
    public static List<Func<UnlockState, AbstractModel, bool>> Rules { get; } = [];

    public bool IsUnlocked(AbstractModel model) => Rules.All(rule => rule(this, model.CanonicalInstance));
}
