/*
 * A one-shot buff that pays out at the start of its owner's player turn and then removes itself.
 * It heals Amount HP and grants 2 × Amount mana. Holding the Mlgyez relic doubles the heal and
 * adds 1 energy. Any unblocked damage to the owner removes it first, unless that relic is held.
 */
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Saves.Runs;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.Relics;
using System.Linq;
using System.Threading.Tasks;

namespace EVREVEL.Scripts.Powers;

[RegisterPower]
public class Mlszxx : ModPowerTemplate
{
    public override PowerType Type => PowerType.Buff;
    public override PowerStackType StackType => PowerStackType.Counter;
    public override PowerAssetProfile AssetProfile => new PowerAssetProfile
    (
        "res://EVREVEL/ui/powers/mlszxx.png",
        "res://EVREVEL/ui/powers/mlszxx.png"
    );

    /// <summary>
    /// Returns false for owners without a player, so those owners get neither the relic bonus nor
    /// the relic's protection from removal.
    /// </summary>
    private bool HasMlgyezRelic()
    {
        if (Owner.Player == null) return false;
        return Owner.Player.Relics.Any(r => r is Mlgyez);
    }

    public override async Task AfterDamageReceived(
        PlayerChoiceContext choiceContext,
        Creature target,
        DamageResult result,
        ValueProp props,
        Creature? dealer,
        CardModel? cardSource)
    {
        if (target == Owner)
        {
            // Damage that is fully blocked leaves UnblockedDamage at 0 and keeps the power.
            if (result.UnblockedDamage != 0)
            {
                if (!HasMlgyezRelic())
                {
                    await PowerCmd.Remove(this);
                }
            }
        }
    }

    public override async Task AfterPlayerTurnStart(PlayerChoiceContext choiceContext, Player player)
    {
        if (player == Owner.Player && Amount > 0)
        {
            int healAmount = Amount;
            // Mana is taken from the undoubled Amount. With 3 stacks and the relic, the payout is
            // 6 heal, 6 mana and 1 energy; without the relic it is 3 heal and 6 mana.
            int manaGain = healAmount * 2;
            bool hasRelic = HasMlgyezRelic();
            if (hasRelic)
            {
                healAmount = Amount * 2;
            }
            await CreatureCmd.Heal(Owner, healAmount, true);
            await ManaConstants.GainMana(Owner.Player, manaGain);
            if (hasRelic)
            {
                await PlayerCmd.GainEnergy(1m, Owner.Player);
            }
            // The power is removed after a single payout, whatever its stack count.
            await PowerCmd.Remove(this);
        }
    }
}
