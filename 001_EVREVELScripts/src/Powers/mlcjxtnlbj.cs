/*
 * A mark that Mlcjxtnl places on enemies and reads for its damage reduction. The mark also reacts
 * when its bearer is about to take a hit at least equal to its current HP. In Monster and Elite
 * combat rooms, each player who has Mlcjxtnl and more than one stack of Mlnl1 then loses one Mlnl1
 * stack.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.ValueProps;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Powers
{
    [RegisterPower]
    public class Mlcjxtnlbj : ModPowerTemplate
    {
        public override PowerType Type => PowerType.Buff;
        public override PowerStackType StackType => PowerStackType.Counter;
        
        protected override bool IsVisibleInternal => true;
        
        public override PowerAssetProfile AssetProfile => new(
            PowerIconPath: "res://EVREVEL/ui/powers/mlcjxtnlbj.png",
            BigPowerIconPath: "res://EVREVEL/ui/powers/mlcjxtnlbj.png"
        );
        
        public override async Task BeforeDamageReceived(PlayerChoiceContext choiceContext, Creature target, decimal amount, ValueProp props, Creature? dealer, CardModel? cardSource)
        {
            if (target != Owner) return;
            
            // Uses the incoming amount exactly as passed to this hook. 10 incoming against 8 HP
            // continues; 7 against 8 stops here.
            if (amount < target.CurrentHp) return;
            
            var combatState = Owner.CombatState;
            if (combatState == null) return;
            
            var currentRoom = combatState.RunState?.CurrentRoom as MegaCrit.Sts2.Core.Rooms.CombatRoom;
            if (currentRoom == null) return;
            
            if (currentRoom.RoomType != MegaCrit.Sts2.Core.Rooms.RoomType.Monster 
                && currentRoom.RoomType != MegaCrit.Sts2.Core.Rooms.RoomType.Elite) return;
            
            // Runs once per player, so each qualifying player loses a stack independently.
            foreach (var player in combatState.Players)
            {
                var playerCreature = player.Creature;
                if (playerCreature == null) continue;
                
                var mlcjxtnlPower = playerCreature.GetPower<Mlcjxtnl>();
                if (mlcjxtnlPower == null) continue;
                
                var mlnl1Power = playerCreature.GetPower<Mlnl1>();
                if (mlnl1Power == null) continue;
                
                var currentStacks = mlnl1Power.Amount;
                // The test is strictly above 1, so this step never takes Mlnl1 below a count of 1.
                if (currentStacks > 1)
                {
                    await PowerCmd.Apply<Mlnl1>(choiceContext, playerCreature, -1m, playerCreature, null);
                }
            }
        }
    }
}
