/*
 * Raises the maximum of the ManaConstants.FullId secondary resource to int.MaxValue, but only for
 * the player whose creature owns this power. It works as a hook listener consulted when that
 * maximum is computed. Any other resource, or any other player, gets the incoming amount back
 * unchanged.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.Keywords;
using STS2RitsuLib.Combat.SecondaryResources;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Powers
{
    [RegisterPower]
    public class Mlcdxnnl : ModPowerTemplate, ISecondaryResourceHookListener
    {
        public decimal ModifyMaxSecondaryResource(SecondaryResourceMaxContext context, decimal amount)
        {
            if (context.Definition.Id != ManaConstants.FullId) return amount;
            
            if (context.Player?.Creature != Owner) return amount;

            // The incoming amount is replaced, not added to, so the result does not depend on any
            // value already computed.
            return int.MaxValue;
        }

        public override PowerType Type => PowerType.Buff;
        public override PowerStackType StackType => PowerStackType.Single;
        
        public override PowerAssetProfile AssetProfile => new(
            PowerIconPath: "res://EVREVEL/ui/powers/mlcdxnnl.png",
            BigPowerIconPath: "res://EVREVEL/ui/powers/mlcdxnnl.png"
        );
    }
}
