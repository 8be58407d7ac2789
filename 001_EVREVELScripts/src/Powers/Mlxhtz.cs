/*
 * Lowers the owner's cost in the secondary resource whose id is ManaConstants.FullId by Amount,
 * never below 0. The power removes itself just before the owner's side ends its turn, so the
 * discount lasts only for the rest of that turn.
 */
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Entities.Players;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using STS2RitsuLib.Combat.SecondaryResources;

namespace EVREVEL.Scripts.Powers;

[RegisterPower]
public class Mlxhtz : ModPowerTemplate, ISecondaryResourceHookListener
{
    public override PowerType Type => PowerType.Buff;
    public override PowerStackType StackType => PowerStackType.Counter;

    public override PowerAssetProfile AssetProfile =>
        new("res://EVREVEL/ui/powers/mlxhtz.png",
            "res://EVREVEL/ui/powers/mlxhtz.png");

    public override async Task BeforeSideTurnEnd(
        PlayerChoiceContext choiceContext,
        CombatSide side,
        IEnumerable<Creature> participants)
    {
        if (side == Owner.Side && Amount > 0)
        {
            await PowerCmd.Remove(this);
        }
    }
    
    /// <summary>
    /// Costs in other resources, and costs paid by other players, are returned unchanged. Example:
    /// a cost of 3 with 2 stacks becomes 1; with 5 stacks it becomes Math.Max(0, -2), which is 0.
    /// </summary>
    public decimal ModifySecondaryResourceCost(SecondaryResourceCostContext context, decimal currentCost)
    {
        if (context.Definition.Id != ManaConstants.FullId) return currentCost;
        if (context.Player?.Creature != Owner) return currentCost;
        int stacks = Amount;
        if (stacks <= 0) return currentCost;
        return Math.Max(0m, currentCost - stacks);
    }
}
