/*
 * Resolves a monster's cola craving at the start of its side's turn by eating food monsters on the
 * field. It first plays a js2 animation, waits one second, and plays a mood animation. If any Cola
 * is alive, it drinks every living Cola for Vigor, JelHunger and Satisfied. Otherwise it eats
 * every other food for that food's effect and gains Strength. Both branches remove the craving
 * afterwards, so it resolves once.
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
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.Monsters;

namespace EVREVEL.Scripts.Powers;

[RegisterPower]
public class WantCola : ModPowerTemplate
{
    public override PowerType Type => PowerType.None;

    public override PowerStackType StackType => PowerStackType.Single;

    public override PowerAssetProfile AssetProfile =>
        new(
            "res://EVREVEL/ui/powers/want_cola.png",
            "res://EVREVEL/ui/powers/want_cola.png");

    public override async Task AfterSideTurnStart(
        CombatSide side,
        IReadOnlyList<Creature> participants,
        ICombatState combatState)
    {
        if (side != Owner.Side) return;

        if (!participants.Contains(Owner)) return;

        if (!Owner.IsAlive) return;

        if (combatState == null) return;

        await CreatureCmd.TriggerAnim(Owner, "js2", 0.1f);

        await Cmd.Wait(1.0f);

        var hasRage = Owner.HasPower<Rage>();
        var hasFull = Owner.HasPower<Full>();
        string animName;
        // Full takes precedence over Rage, which takes precedence over the calm dj1 animation.
        if (hasFull)
        {
            animName = "dj3";
        }
        else if (hasRage)
        {
            animName = "dj2";
        }
        else
        {
            animName = "dj1";
        }

        await CreatureCmd.TriggerAnim(Owner, animName, 0.1f);

        var colas = combatState.Creatures.Where(c => c.IsAlive && c.Monster is Cola).ToList();
        if (colas.Count > 0)
        {
            var killCount = 0;
            foreach (var cola in colas)
            {
                await CreatureCmd.Kill(cola);
                killCount++;
            }

            // Each Cola is worth 10 Vigor, so drinking two colas gives 20 Vigor and 2 JelHunger.
            var vigorAmount = killCount * 10;
            if (vigorAmount > 0)
            {
                await PowerCmd.Apply<VigorPower>(new ThrowingPlayerChoiceContext(), Owner, vigorAmount, Owner, null);
            }

            await PowerCmd.Apply<JelHunger>(new ThrowingPlayerChoiceContext(), Owner, killCount, Owner, null);

            // Satisfied makes the owner take 70% damage until its side's next turn start, and the
            // satisfied craving also drops Rage.
            await PowerCmd.Apply<Satisfied>(new ThrowingPlayerChoiceContext(), Owner, 1, Owner, null);

            if (Owner.HasPower<Rage>())
            {
                await PowerCmd.Remove(Owner.GetPower<Rage>()!);
            }

            await PowerCmd.Remove(this);
        }
        else
        {
            // With no Cola, each living food monster grants its effect and is then killed. Fries
            // gives 15 block, Hamburger heals 20, and SpicyWings deals 30 self damage plus 10
            // TooSpicy.
            var foodMonsters = combatState.Creatures.Where(c => c.IsAlive && IsFoodMonster(c)).ToList();
            var totalKilled = 0;
            foreach (var food in foodMonsters)
            {
                if (food.Monster is Cola)
                {
                    await PowerCmd.Apply<VigorPower>(new ThrowingPlayerChoiceContext(), Owner, 10, Owner, null);
                }
                else if (food.Monster is Fries)
                {
                    await CreatureCmd.GainBlock(Owner, 15, ValueProp.Unpowered, null);
                }
                else if (food.Monster is Hamburger)
                {
                    await CreatureCmd.Heal(Owner, 20);
                }
                else if (food.Monster is SpicyWings)
                {
                    await CreatureCmd.Damage(new ThrowingPlayerChoiceContext(), Owner, 30, DamageProps.unpowered, null);
                    await PowerCmd.Apply<TooSpicy>(new ThrowingPlayerChoiceContext(), Owner, 10, Owner, null);
                }

                await CreatureCmd.Kill(food);
                totalKilled++;
            }

            // JelHunger is applied only when something was eaten, but the 2 Strength below is
            // granted even when no food was found.
            if (totalKilled > 0)
            {
                await PowerCmd.Apply<JelHunger>(new ThrowingPlayerChoiceContext(), Owner, totalKilled, Owner, null);
            }

            await PowerCmd.Apply<StrengthPower>(new ThrowingPlayerChoiceContext(), Owner, 2, Owner, null);

            await PowerCmd.Remove(this);
        }
    }

    /// <summary>
    /// Matches the same four food types that TodaysMenu treats as food.
    /// </summary>
    private bool IsFoodMonster(Creature creature)
    {
        return creature.Monster is Cola or Fries or Hamburger or SpicyWings;
    }
}
