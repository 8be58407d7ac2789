/*
 * Whenever a card owned by this power's creature is exhausted, deals Amount damage to one hittable
 * enemy. The target is picked at random with the CombatTargets generator.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Hooks;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.ValueProps;

namespace Brinovik.BrinovikCode.Powers;

public sealed class Ghost_Storm_Power : Brinovik_Power
{
    public override PowerType Type => PowerType.Buff;
    public override PowerStackType StackType => PowerStackType.Single;
    
    public override string CustomPackedIconPath => "res://Brinovik/Images/Powers/GhostStorm-P.png";
    public override string CustomBigIconPath => "res://Brinovik/Images/Powers/GhostStorm-P.png";
    
    public override async Task AfterCardExhausted(PlayerChoiceContext choiceContext, CardModel card, bool _)
    {
        // Exhaust events from other players' cards are ignored.
        if (card.Owner.Creature != Owner) 
            return;
        
        var damage = Amount;
        
        if (damage <= 0) 
            return;
            
        // 5. 获取场上存活的敌人列表（排除自己等）
        var enemies = CombatState.HittableEnemies.ToList();
        // With no hittable enemy there is nothing to hit, and NextItem is never called on an empty
        // list.
        if (enemies.Count == 0) 
            return;
        
        // 6. 随机挑选一个敌人
        var rng = Owner.Player.RunState.Rng.CombatTargets; 
        var target = rng.NextItem(enemies);
        
        // 7. 对该目标造成伤害
        if (target != null)
        {
            // Only Unpowered is passed here, not Unblockable. The damage is the raw Amount, so
            // Amount 3 deals 3.
            await CreatureCmd.Damage(choiceContext, 
                new[] { target }, 
                damage, 
                ValueProp.Unpowered, 
                null, 
                null
            );
        }
    }
}
