/*
 * Counts up toward a threshold. The first time its own stack count reaches 40, it turns itself
 * into 4 stacks of Full on the same creature and then removes itself. Amount changes to any other
 * power are ignored.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Models;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Powers
{
    [RegisterPower]
    public class JelHunger : ModPowerTemplate
    {
        private const int FullnessThreshold = 40;
        /// <summary>
        /// Set before the awaited commands, so a further amount change that arrives while they run
        /// cannot apply Full a second time.
        /// </summary>
        private bool _hasTriggered = false;
        
        public override async Task AfterPowerAmountChanged(PlayerChoiceContext choiceContext, PowerModel power, decimal amount, Creature? applier, CardModel? cardSource)
        {
            if (power != this) return;
            if (_hasTriggered) return;
            
            // The check tests the total, not the increment. A change from 38 to 41 passes it.
            if (this.Amount >= FullnessThreshold)
            {
                _hasTriggered = true;
                
                await PowerCmd.Apply<Full>(choiceContext, Owner, 4m, Owner, null);
                await PowerCmd.Remove(this);
            }
        }
        
        public override PowerType Type => PowerType.Buff;
        public override PowerStackType StackType => PowerStackType.Counter;
        
        public override PowerAssetProfile AssetProfile => new(
            PowerIconPath: "res://EVREVEL/ui/powers/jel_hunger.png",
            BigPowerIconPath: "res://EVREVEL/ui/powers/jel_hunger.png"
        );
    }
}
