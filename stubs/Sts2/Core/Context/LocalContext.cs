// Stand-in for the host game: who the local player is (the first player; there is no multiplayer here).
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Runs;

namespace MegaCrit.Sts2.Core.Context;

public static class LocalContext
{
    public static bool IsMe(Player? player) => player != null && player.RunState.Players.FirstOrDefault() == player;

    public static Player? GetMe(IRunState? runState) => runState?.Players.FirstOrDefault();
}
