/*
 * Cscsfpower is a counter buff that waits for its owner to take unblocked damage. When that
 * happens, it calls RuptureHelper.TriggerRupture with a count of two per stack and no excluded
 * card, then removes itself. If the owner's player starts a turn first, the power is removed with
 * no effect. So it lasts at most until that turn start.
 */
using HarmonyLib;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.ValueProps;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Powers;

[RegisterPower]
public class Cscsfpower : ModPowerTemplate
{
    /// <summary>
    /// This is multiplied by Amount, so 3 stacks give a count of 6.
    /// </summary>
    public const int ResolveExhaustCountPerStack = 2;

    public override PowerType Type => PowerType.Buff;
    public override PowerStackType StackType => PowerStackType.Counter;

    public override PowerAssetProfile AssetProfile => new(
        IconPath: "res://EVREVEL/ui/powers/cscsfpower.png",
        BigIconPath: "res://EVREVEL/ui/powers/cscsfpower.png"
    );

    private async Task TriggerRupture(PlayerChoiceContext choiceContext, int totalCount)
    {
        await RuptureHelper.TriggerRupture(choiceContext, Owner.Player!, totalCount, null, false);
    }

    public override async Task AfterDamageReceived(
        PlayerChoiceContext choiceContext,
        Creature target,
        DamageResult result,
        ValueProp props,
        Creature? dealer,
        CardModel? cardSource)
    {
        if (target != Owner)
            return;

        // Damage that is fully blocked leaves UnblockedDamage at zero or below, and then nothing
        // triggers.
        if (result.UnblockedDamage <= 0)
            return;

        var stackCount = Amount;
        if (stackCount <= 0)
            return;

        // The rupture runs before removal, so it uses the stack count captured just above.
        await TriggerRupture(choiceContext, stackCount * ResolveExhaustCountPerStack);
        await PowerCmd.Remove(this);
    }

    /// <summary>
    /// Turn starts of other players are ignored. The Amount check removes the power only while it
    /// still holds stacks.
    /// </summary>
    public override async Task AfterPlayerTurnStart(PlayerChoiceContext choiceContext, Player player)
    {
        if (player != Owner.Player)
            return;

        if (Amount > 0)
        {
            await PowerCmd.Remove(this);
        }
    }
}
