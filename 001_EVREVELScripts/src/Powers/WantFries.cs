/*
 * A single-stack buff that makes its owner eat other monsters at the start of the owner's side
 * turn and then removes itself. AfterSideTurnStart plays a wind-up animation and a state
 * animation, then looks first for living Fries. If any are alive, it kills all of them, heals,
 * adds JelHunger and Satisfied, and clears Rage. Otherwise it devours every living Cola, Fries,
 * Hamburger and SpicyWings monster, applies a per-type effect for each, then adds JelHunger and 2
 * Strength. Both paths remove the power at the end, so it pays out on at most one turn start.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.ValueProps;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Powers;

[RegisterPower]
public class WantFries : ModPowerTemplate
{
	public override PowerType Type => PowerType.Buff;
    public override PowerStackType StackType => PowerStackType.Single;

    public override PowerAssetProfile AssetProfile =>
        new("res://EVREVEL/ui/powers/want_fries.png",
            "res://EVREVEL/ui/powers/want_fries.png");

    /// <summary>
    /// Matches the four food monster types eaten by the fallback branch; any other creature is left
    /// alone.
    /// </summary>
    private bool IsFoodMonster(Creature creature)
    {
        return creature.Monster is Monsters.Cola or Monsters.Fries or Monsters.Hamburger or Monsters.SpicyWings;
    }

    public override async Task AfterSideTurnStart(CombatSide side, IReadOnlyList<Creature> participants, ICombatState combatState)
    {
        // These guards limit the effect to the owner's own side's turn start while the owner is a
        // live participant. An early return keeps the power for a later turn.
        if (side != Owner.Side) return;
        if (!participants.Contains(Owner)) return;
        if (!Owner.IsAlive) return;
        if (combatState == null) return;
        
        await CreatureCmd.TriggerAnim(Owner, "js2", 0.1f);
        await Cmd.Wait(1f);
        
        bool hasRage = Owner.HasPower<Rage>();
        bool hasFull = Owner.HasPower<Full>();
        // Full plays dj3, Rage alone plays dj2, and neither plays dj1. This reflects the owner's
        // state before any eating below.
        string animName = hasFull ? "dj3" : (hasRage ? "dj2" : "dj1");
        await CreatureCmd.TriggerAnim(Owner, animName, 0.1f);
        
        // ToList takes a fixed snapshot, so the kill loop iterates a copy rather than the live
        // creature collection.
        var fries = combatState.Creatures.Where(c => c.IsAlive && c.Monster is Monsters.Fries).ToList();
        if (fries.Count > 0)
        {
            int killCount = 0;
            foreach (var f in fries)
            {
                await CreatureCmd.Kill(f);
                killCount++;
            }
            
            // Healing is 20 per Fries eaten, so two Fries heal 40, and JelHunger gains one stack
            // per kill.
            int healAmount = killCount * 20;
            if (healAmount > 0)
            {
                await CreatureCmd.Heal(Owner, healAmount, true);
            }
            
            await PowerCmd.Apply<JelHunger>(new MegaCrit.Sts2.Core.GameActions.Multiplayer.ThrowingPlayerChoiceContext(), Owner, killCount, Owner, null);
            
            await PowerCmd.Apply<Satisfied>(new MegaCrit.Sts2.Core.GameActions.Multiplayer.ThrowingPlayerChoiceContext(), Owner, 1, Owner, null);
            if (Owner.HasPower<Rage>())
            {
                // Rage is cleared after Satisfied is applied. The power then removes itself and
                // returns, which skips the fallback feast and the Strength gain.
                await PowerCmd.Remove(Owner.GetPower<Rage>()!);
            }
            await PowerCmd.Remove(this);
            return;
        }
        
        // This point is reached only when no Fries are alive, so every other living food monster
        // is eaten instead.
        var foodMonsters = combatState.Creatures.Where(c => c.IsAlive && IsFoodMonster(c)).ToList();
        
        int totalKilled = 0;
        foreach (var food in foodMonsters)
        {
            if (food.Monster is Monsters.Cola)
            {
                await PowerCmd.Apply<VigorPower>(new MegaCrit.Sts2.Core.GameActions.Multiplayer.ThrowingPlayerChoiceContext(), Owner, 10, Owner, null);
            }
            else if (food.Monster is Monsters.Fries)
            {
                await CreatureCmd.GainBlock(Owner, 15, ValueProp.Move, null, false);
            }
            else if (food.Monster is Monsters.Hamburger)
            {
                await CreatureCmd.Heal(Owner, 20, true);
            }
            else if (food.Monster is Monsters.SpicyWings)
            {
                // Each SpicyWings eaten deals the owner 30 damage marked unblockable and
                // unpowered, plus 1 stack of TooSpicy.
                await CreatureCmd.Damage(new MegaCrit.Sts2.Core.GameActions.Multiplayer.ThrowingPlayerChoiceContext(), Owner, 30, ValueProp.Unblockable | ValueProp.Unpowered, null, null);
                await PowerCmd.Apply<TooSpicy>(new MegaCrit.Sts2.Core.GameActions.Multiplayer.ThrowingPlayerChoiceContext(), Owner, 1, Owner, null);
            }
            
            await CreatureCmd.Kill(food);
            totalKilled++;
        }
        
        if (totalKilled > 0)
        {
            await PowerCmd.Apply<JelHunger>(new MegaCrit.Sts2.Core.GameActions.Multiplayer.ThrowingPlayerChoiceContext(), Owner, totalKilled, Owner, null);
        }
        
        // Strength is applied even when totalKilled is 0. For example, two Hamburgers and one Cola
        // give 40 healing, 10 Vigor and 3 JelHunger, then 2 Strength.
        await PowerCmd.Apply<StrengthPower>(new MegaCrit.Sts2.Core.GameActions.Multiplayer.ThrowingPlayerChoiceContext(), Owner, 2, Owner, null);
        await PowerCmd.Remove(this);
    }
}
