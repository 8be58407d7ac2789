/*
 * Burn is a counter debuff that hurts its owner at the start of each side's turn the owner takes
 * part in, then halves its own stacks. It deals damage equal to the current stack count and then
 * cuts the counter in half, rounding down.
 */
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.ValueProps;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Powers;

[RegisterPower]
public class Burn : ModPowerTemplate
{
    public override PowerType Type => PowerType.Debuff;
    public override PowerStackType StackType => PowerStackType.Counter;

    public override PowerAssetProfile AssetProfile => new(
        IconPath: "res://EVREVEL/ui/powers/burn.png",
        BigIconPath: "res://EVREVEL/ui/powers/burn.png"
    );

    public override async Task AfterSideTurnStart(
        CombatSide side,
        IReadOnlyList<Creature> participants,
        ICombatState combatState)
    {
        // The hook fires for every side's turn start, so the owner must be among that side's
        // participants before anything happens.
        if (!participants.Contains(Owner))
            return;

        // Amount is read once, so the damage and the halving both use the same number.
        var currentStacks = Amount;

        if (currentStacks <= 0)
            return;

        var damageContext = new ThrowingPlayerChoiceContext();

        await CreatureCmd.Damage(
            damageContext,
            Owner,
            currentStacks,
            ValueProp.Unpowered | ValueProp.Move,
            null,
            null
        );

        // Integer division rounds down. For 5 stacks the owner takes 5 damage, newAmount is 2 and
        // reduceAmount is 3. For 1 stack, reduceAmount is 1, which leaves 0.
        var newAmount = currentStacks / 2;
        var reduceAmount = currentStacks - newAmount;

        if (reduceAmount > 0)
        {
            var updateContext = new ThrowingPlayerChoiceContext();
            // Applying -reduceAmount of Burn lowers the counter from currentStacks to newAmount.
            // The original Applier is kept.
            await PowerCmd.Apply<Burn>(
                updateContext,
                Owner,
                -reduceAmount,
                Applier,
                null,
                false
            );
        }
    }
}
