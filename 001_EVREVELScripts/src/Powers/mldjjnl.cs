/*
 * A retaliation power. When its owner takes damage from another creature, it deals that creature
 * damage equal to the owner's player's current ManaConstants.FullId resource, flagged Unblockable
 * and Unpowered. It then loses one stack.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.ValueProps;
using STS2RitsuLib.Combat.SecondaryResources;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Powers
{
    [RegisterPower]
    public class Mldjjnl : ModPowerTemplate
    {
        public override PowerType Type => PowerType.Buff;
        public override PowerStackType StackType => PowerStackType.Counter;
        
        public override PowerAssetProfile AssetProfile => new(
            PowerIconPath: "res://EVREVEL/ui/powers/mldjjnl.png",
            BigPowerIconPath: "res://EVREVEL/ui/powers/mldjjnl.png"
        );
        
        public override async Task AfterDamageReceived(PlayerChoiceContext choiceContext, Creature target, DamageResult result, ValueProp props, Creature? dealer, CardModel? cardSource)
        {
            if (target != Owner) return;
            
            if (dealer == null) return;
            
            // Self-inflicted damage is skipped, so the owner never retaliates against itself.
            if (dealer == Owner) return;
            
            int currentMana = SecondaryResourceCmd.Get(Owner.Player, ManaConstants.FullId);
            
            // With 0 or less of the resource, nothing happens and no stack is spent. With 12 of
            // it, the dealer takes 12 damage and one stack is consumed.
            if (currentMana <= 0) return;
            
            await CreatureCmd.Damage(choiceContext, dealer, currentMana, ValueProp.Unblockable | ValueProp.Unpowered, Owner, null, null);
            
            await PowerCmd.Apply<Mldjjnl>(choiceContext, Owner, -1m, Owner, null);
        }
    }
}
