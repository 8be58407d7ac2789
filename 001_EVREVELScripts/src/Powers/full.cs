/*
 * Steers a monster's move choice over a countdown. When applied, it forces the owner's move state
 * machine into the state keyed "FINAL_ATTACK", if that state exists. At the end of each of the
 * owner's side turns it grants 2 Strength and lowers its own count by one. When the count reaches
 * zero it forces the "ESCAPE_MOVE" state. An owner that is not a monster, or has no state machine
 * or no such state, still gets the Strength and the countdown.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Powers;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using MegaCrit.Sts2.Core.MonsterMoves.MonsterMoveStateMachine;

namespace EVREVEL.Scripts.Powers
{
    [RegisterPower]
    public class Full : ModPowerTemplate
    {
        /// <summary>
        /// Set only when a switch actually happened, so later calls to AfterApplied do not redirect
        /// the move again.
        /// </summary>
        private bool _hasSwitched = false;
        
        public override async Task AfterApplied(Creature applier, CardModel? cardSource)
        {
            if (_hasSwitched) return;
            
            var monster = Owner.Monster;
            if (monster == null) return;
            
            var stateMachine = monster.MoveStateMachine;
            if (stateMachine == null) return;
            
            MoveState? finalAttackState = null;
            // A linear scan for the exact key. A state stored under that key that is not a
            // MoveState is ignored.
            foreach (var kvp in stateMachine.States)
            {
                if (kvp.Key == "FINAL_ATTACK" && kvp.Value is MoveState moveState)
                {
                    finalAttackState = moveState;
                    break;
                }
            }
            
            if (finalAttackState != null)
            {
                monster.SetMoveImmediate(finalAttackState, true);
                _hasSwitched = true;
            }
        }
        
        public override async Task AfterSideTurnEnd(PlayerChoiceContext choiceContext, MegaCrit.Sts2.Core.Combat.CombatSide side, IEnumerable<Creature> participants)
        {
            if (side != Owner.Side) return;

            await PowerCmd.Apply<StrengthPower>(choiceContext, Owner, 2m, Owner, null);
            
            // Read after the Strength is applied. newAmount is derived from this snapshot, so 4
            // stacks give 3, and only a snapshot of 1 leads to the escape switch.
            var currentStacks = this.Amount;
            if (currentStacks > 0)
            {
                var newAmount = currentStacks - 1;
                
                // Applying a negative amount lowers the counter by one.
                await PowerCmd.Apply<Full>(choiceContext, Owner, -1m, Owner, null);
                
                if (newAmount == 0)
                {
                    var monster = Owner.Monster;
                    if (monster != null)
                    {
                        var stateMachine = monster.MoveStateMachine;
                        if (stateMachine != null)
                        {
                            MoveState? escapeState = null;
                            foreach (var kvp in stateMachine.States)
                            {
                                if (kvp.Key == "ESCAPE_MOVE" && kvp.Value is MoveState moveState)
                                {
                                    escapeState = moveState;
                                    break;
                                }
                            }
                            
                            if (escapeState != null)
                            {
                                monster.SetMoveImmediate(escapeState, true);
                            }
                        }
                    }
                }
            }
        }
        
        public override PowerType Type => PowerType.Buff;
        public override PowerStackType StackType => PowerStackType.Counter;
        
        public override PowerAssetProfile AssetProfile => new(
            PowerIconPath: "res://EVREVEL/ui/powers/full.png",
            BigPowerIconPath: "res://EVREVEL/ui/powers/full.png"
        );
    }
}
