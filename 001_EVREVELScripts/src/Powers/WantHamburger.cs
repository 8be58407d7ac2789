/*
 * A single-stack buff that runs once when its owner's side starts a turn: the owner animates, then
 * consumes other monsters, then drops the buff. Hamburgers are the preferred meal. If any are
 * alive, all are killed for 20 healing each, and the owner gains that many JelHunger stacks plus
 * Satisfied and loses Rage. With no Hamburger alive, the owner eats every living food monster
 * instead, with a different effect per type, and ends with 2 Strength. Either path removes the
 * power, while a failed guard leaves it waiting for the next turn start.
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
public class WantHamburger : ModPowerTemplate
{
	public override PowerType Type => PowerType.Buff;
    public override PowerStackType StackType => PowerStackType.Single;

    public override PowerAssetProfile AssetProfile =>
        new("res://EVREVEL/ui/powers/want_hamburger.png",
            "res://EVREVEL/ui/powers/want_hamburger.png");

    /// <summary>
    /// True only for Cola, Fries, Hamburger and SpicyWings monsters, which is the set the fallback
    /// branch kills.
    /// </summary>
    private bool IsFoodMonster(Creature creature)
    {
        return creature.Monster is Monsters.Cola or Monsters.Fries or Monsters.Hamburger or Monsters.SpicyWings;
    }

    public override async Task AfterSideTurnStart(CombatSide side, IReadOnlyList<Creature> participants, ICombatState combatState)
    {
        // The hook fires for every side, so this filter ignores the opposing side's turn start, as
        // well as an owner that is absent from the participants or dead.
        if (side != Owner.Side) return;
        if (!participants.Contains(Owner)) return;
        if (!Owner.IsAlive) return;
        if (combatState == null) return;
        
        // The js2 animation and the one-second wait happen on every successful trigger, before the
        // code checks which branch applies.
        await CreatureCmd.TriggerAnim(Owner, "js2", 0.1f);
        await Cmd.Wait(1f);
        
        bool hasRage = Owner.HasPower<Rage>();
        bool hasFull = Owner.HasPower<Full>();
        // The choice is made before Rage or Satisfied change below: Full gives dj3, otherwise Rage
        // gives dj2, otherwise dj1.
        string animName = hasFull ? "dj3" : (hasRage ? "dj2" : "dj1");
        await CreatureCmd.TriggerAnim(Owner, animName, 0.1f);
        
        // Only living Hamburgers count. Copying them with ToList keeps the loop stable while each
        // one is killed.
        var hamburgers = combatState.Creatures.Where(c => c.IsAlive && c.Monster is Monsters.Hamburger).ToList();
        if (hamburgers.Count > 0)
        {
            int killCount = 0;
            foreach (var burger in hamburgers)
            {
                await CreatureCmd.Kill(burger);
                killCount++;
            }
            
            // Healing scales with the number killed, so three Hamburgers heal 60.
            int healAmount = killCount * 20;
            if (healAmount > 0)
            {
                await CreatureCmd.Heal(Owner, healAmount, true);
            }
            
            // JelHunger stacks equal the number of Hamburgers eaten. Satisfied is always a single
            // stack.
            await PowerCmd.Apply<JelHunger>(new MegaCrit.Sts2.Core.GameActions.Multiplayer.ThrowingPlayerChoiceContext(), Owner, killCount, Owner, null);
            
            await PowerCmd.Apply<Satisfied>(new MegaCrit.Sts2.Core.GameActions.Multiplayer.ThrowingPlayerChoiceContext(), Owner, 1, Owner, null);
            if (Owner.HasPower<Rage>())
            {
                await PowerCmd.Remove(Owner.GetPower<Rage>()!);
            }
            // Returning here means the preferred branch never grants Strength and never touches
            // other food monsters.
            await PowerCmd.Remove(this);
            return;
        }
        
        // Without Hamburgers, the owner eats every living food monster, each giving its own
        // effect.
        var foodMonsters = combatState.Creatures.Where(c => c.IsAlive && IsFoodMonster(c)).ToList();
        
        int totalKilled = 0;
        foreach (var food in foodMonsters)
        {
            if (food.Monster is Monsters.Cola)
            {
                // Cola gives 10 Vigor, Fries give 15 block, and each Hamburger heals 20.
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
                // SpicyWings cost the owner 30 damage that ignores block and power modifiers, plus
                // one TooSpicy stack.
                await CreatureCmd.Damage(new MegaCrit.Sts2.Core.GameActions.Multiplayer.ThrowingPlayerChoiceContext(), Owner, 30, ValueProp.Unblockable | ValueProp.Unpowered, null, null);
                await PowerCmd.Apply<TooSpicy>(new MegaCrit.Sts2.Core.GameActions.Multiplayer.ThrowingPlayerChoiceContext(), Owner, 1, Owner, null);
            }
            
            await CreatureCmd.Kill(food);
            totalKilled++;
        }
        
        if (totalKilled > 0)
        {
            // JelHunger is skipped when nothing was eaten, whereas the Strength below is always
            // applied.
            await PowerCmd.Apply<JelHunger>(new MegaCrit.Sts2.Core.GameActions.Multiplayer.ThrowingPlayerChoiceContext(), Owner, totalKilled, Owner, null);
        }
        
        await PowerCmd.Apply<StrengthPower>(new MegaCrit.Sts2.Core.GameActions.Multiplayer.ThrowingPlayerChoiceContext(), Owner, 2, Owner, null);
        await PowerCmd.Remove(this);
    }
}
