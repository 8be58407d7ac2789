/*
 * Gives its owner a damage reduction until its side's next turn starts. Damage aimed at the owner
 * is scaled by 0.7, so a 10 damage hit becomes 7. Damage to any other creature keeps a multiplier
 * of 1. The power removes itself at the start of the owner's side turn.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.ValueProps;

namespace EVREVEL.Scripts.Powers;

[RegisterPower]
public class Satisfied : ModPowerTemplate
{
    public override PowerType Type => PowerType.None;

    public override PowerStackType StackType => PowerStackType.Single;

    public override PowerAssetProfile AssetProfile =>
        new("res://EVREVEL/ui/powers/satisfied.png", "res://EVREVEL/ui/powers/satisfied.png");

    public override decimal ModifyDamageMultiplicative(Creature? target, decimal amount, ValueProp props,
        Creature? dealer,
        CardModel? cardSource, CardPlay? cardPlay)
    {
        if (target != Owner) return 1.0m;
        return 0.7m;
    }

    public override async Task AfterSideTurnStart(
        CombatSide side,
        IReadOnlyList<Creature> participants,
        ICombatState combatState)
    {
        // Both checks must pass, so the power stays when another side's turn starts or when the
        // owner is not among that turn's participants.
        if (side != Owner.Side) return;

        if (!participants.Contains(Owner)) return;

        await PowerCmd.Remove(this);
    }
}
