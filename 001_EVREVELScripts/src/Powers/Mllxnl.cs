using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.ValueProps;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Powers;

/// <summary>
/// Bleed (流血): at the start of its owner's turn the owner loses HP equal to the stacks, then one
/// stack goes, so n stacks deal n + (n-1) + ... + 1 = n(n+1)/2 in all (what Mljdnz aims with and
/// ShivThrowCard cashes out).
/// </summary>
[RegisterPower]
public class Mllxnl : ModPowerTemplate
{
    public override PowerType Type => PowerType.Debuff;

    public override PowerStackType StackType => PowerStackType.Counter;

    public override PowerAssetProfile AssetProfile => new(
        "res://EVREVEL/ui/powers/mllxnl.png",
        "res://EVREVEL/ui/powers/mllxnl.png");

    public override async Task AfterSideTurnStart(CombatSide side, IReadOnlyList<Creature> participants, ICombatState combatState)
    {
        if (side != Owner.Side || !Owner.IsAlive) return;
        await CreatureCmd.Damage(new ThrowingPlayerChoiceContext(), Owner, Amount, ValueProp.Unblockable | ValueProp.Unpowered, null);
        await PowerCmd.Decrement(this);
    }
}
