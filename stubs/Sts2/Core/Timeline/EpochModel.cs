// Stand-in for the host game: an epoch of the timeline (obtaining it unlocks what it gates).
namespace MegaCrit.Sts2.Core.Timeline;

public abstract class EpochModel
{
    /// <summary>The epoch's persistent identity (what the profile stores once it is obtained).</summary>
    public abstract string Id { get; }

    public override string ToString() => Id;
}
