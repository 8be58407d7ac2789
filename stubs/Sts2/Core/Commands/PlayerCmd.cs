// Stand-in for the host game: player commands (energy, gold, potion slots, ending the turn).
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Entities.Gold;
using MegaCrit.Sts2.Core.Entities.Players;

namespace MegaCrit.Sts2.Core.Commands;

public static class PlayerCmd
{
    public static Task GainEnergy(decimal amount, Player player)
    {
        if (player.PlayerCombatState is { } state) state.Energy = Math.Max(0, state.Energy + (int)amount);
        return Task.CompletedTask;
    }

    public static Task LoseEnergy(decimal amount, Player player) => GainEnergy(-amount, player);

    public static Task GainGold(int amount, Player player, bool silent = false)
    {
        player.Gold = Math.Max(0, player.Gold + amount);
        return Task.CompletedTask;
    }

    public static Task LoseGold(int amount, Player player, GoldLossType lossType)
    {
        player.Gold = Math.Max(0, player.Gold - amount);
        return Task.CompletedTask;
    }

    public static Task GainMaxPotionCount(int amount, Player player)
    {
        player.MaxPotionCount += amount;
        return Task.CompletedTask;
    }

    /// <summary>Asks for the player's turn to end once the current play finishes.</summary>
    public static void EndTurn(Player player, bool canBackOut) => CombatManager.Instance.RequestEndTurn(player);
}
