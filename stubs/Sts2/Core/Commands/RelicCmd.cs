// Stand-in for the host game: obtaining and replacing relics.
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Models;

namespace MegaCrit.Sts2.Core.Commands;

public static class RelicCmd
{
    public static async Task<T> Obtain<T>(Player player) where T : RelicModel => (T)await Obtain(ModelDb.Relic<T>(), player);

    /// <summary>Gives the player the relic (a mutable copy when given the canonical one), then AfterObtained.</summary>
    public static async Task<RelicModel> Obtain(RelicModel relic, Player player)
    {
        if (!relic.IsMutable) relic = relic.ToMutable();
        relic.Owner = player;
        player.RelicList.Add(relic);
        await relic.AfterObtained();
        return relic;
    }

    /// <summary>Puts the new relic in the old one's place.</summary>
    public static async Task Replace(RelicModel oldRelic, RelicModel newRelic)
    {
        var player = oldRelic.Owner;
        var index = player.RelicList.IndexOf(oldRelic);
        if (index < 0) return;
        if (!newRelic.IsMutable) newRelic = newRelic.ToMutable();
        newRelic.Owner = player;
        player.RelicList[index] = newRelic;
        await newRelic.AfterObtained();
    }
}
