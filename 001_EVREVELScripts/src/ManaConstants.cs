/*
 * Holds the mana resource ids and the rules for gaining mana. GainMana clamps each gain to the cap
 * from GetEffectiveMax unless a cap-lifting power is present, and reports how much it actually
 * added.
 */
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Relics;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Models;
using STS2RitsuLib.Combat.SecondaryResources;

namespace EVREVEL.Scripts;

public static class ManaConstants
{
    public const string LocalId = "mana";

    /// <summary>
    /// Default id used until Entry.Init overwrites it with the id the registry returns.
    /// </summary>
    public static string FullId { get; set; } =
        Entry.ModId + "_SECONDARY_RESOURCE_" + LocalId.ToUpperInvariant();

    public const int DefaultMaxMana = 10;

    public static async Task<int> GainMana(
        Player? player,
        int amount,
        AbstractModel? source = null)
    {
        // A null player or a non-positive amount gains nothing and returns 0.
        if (player == null || amount <= 0)
        {
            return 0;
        }

        // Characters other than EvrevelCharacter get the max-mana power at the default of 10 the
        // first time they gain mana.
        if (player.Character is not EvrevelCharacter && player.Creature != null &&
            !player.Creature.HasPower<Mlsmmz>())
        {
            await PowerCmd.Apply<Mlsmmz>(
                new MegaCrit.Sts2.Core.GameActions.Multiplayer.ThrowingPlayerChoiceContext(),
                player.Creature,
                DefaultMaxMana,
                player.Creature,
                null);
        }

        // Having either Mlcdxnnl or Mlhddlpower removes the cap, so the full requested amount is
        // added.
        var manaCapLiftedByPowers = player.Creature?.HasPower<Mlcdxnnl>() == true ||
                                    player.Creature?.HasPower<Mlhddlpower>() == true;
        if (!manaCapLiftedByPowers)
        {
            var maxMana = GetEffectiveMax(player);
            var currentMana = SecondaryResourceCmd.Get(player, FullId);
            // Example: with cap 10, current 7 and a request of 5, the gain is 3; at the cap
            // nothing is gained.
            amount = Math.Min(amount, maxMana - currentMana);
        }

        if (amount > 0)
        {
            await SecondaryResourceCmd.Gain(player, FullId, amount, source);
        }

        return amount;
    }

    public static int GetEffectiveMax(Player player)
    {
        // The cap comes from the Mlyw relic's MaxMana first, then the Mlsmmz power's amount, then
        // 10; a value of zero falls through to the next source.
        var relic = player.GetRelic<Mlyw>();
        if (relic != null && relic.MaxMana > 0)
        {
            return relic.MaxMana;
        }

        var power = player.Creature?.GetPower<Mlsmmz>();
        if (power != null && power.Amount > 0)
        {
            return power.Amount;
        }

        return DefaultMaxMana;
    }
}
