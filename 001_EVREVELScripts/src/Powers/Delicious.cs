/*
 * Defines a marker power for monsters that reacts when a player's hit is at least the owner's
 * current HP. The player is offered a potion matching the food monster. If the owner is one of the
 * four food monsters, a living Mljlboss in the same combat plays its die1 animation.
 * ProcurePotionByMonsterType maps each monster type to its potion, and BeforeDamageReceived
 * decides when it runs and drives the animation. The static _die1Playing flag is shared by every
 * instance of this power.
 */
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.CardRewardAlternatives;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Merchant;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.Entities.Relics;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Hooks;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Localization.Formatters;
using MegaCrit.Sts2.Core.Localization.Macros;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Rewards;
using MegaCrit.Sts2.Core.Rooms;
using MegaCrit.Sts2.Core.ValueProps;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Powers;

[RegisterPower]
public class Delicious : ModPowerTemplate
{
    public override PowerType Type => PowerType.None;
    public override PowerStackType StackType => PowerStackType.Single;
    public override PowerAssetProfile AssetProfile => new("res://EVREVEL/ui/powers/delicious.png", "res://EVREVEL/ui/powers/delicious.png");

    /// <summary>
    /// Static, so while one owner's hook awaits the animation, a qualifying hit on any other
    /// Delicious owner skips the animation step instead of starting a second one; the potion step
    /// is not guarded by it.
    /// </summary>
    private static bool _die1Playing = false;

    private async Task ProcurePotionByMonsterType(Player player, Creature creature)
    {
        var monsterModel = creature.Monster;
        if (monsterModel == null) return;

        // Monsters of any other type yield no potion.
        if (monsterModel is EVREVEL.Scripts.Monsters.Cola)
        {
            await PotionCmd.TryToProcure<EVREVEL.Scripts.Potions.ColaPotion>(player);
        }
        else if (monsterModel is EVREVEL.Scripts.Monsters.Fries)
        {
            await PotionCmd.TryToProcure<EVREVEL.Scripts.Potions.FriesPotion>(player);
        }
        else if (monsterModel is EVREVEL.Scripts.Monsters.Hamburger)
        {
            await PotionCmd.TryToProcure<EVREVEL.Scripts.Potions.HamburgerPotion>(player);
        }
        else if (monsterModel is EVREVEL.Scripts.Monsters.SpicyWings)
        {
            await PotionCmd.TryToProcure<EVREVEL.Scripts.Potions.SpicyWingsPotion>(player);
        }
    }

    public override async Task BeforeDamageReceived(
        PlayerChoiceContext choiceContext,
        Creature target,
        decimal amount,
        ValueProp props,
        Creature? dealer,
        CardModel? cardSource)
    {
        if (target != Owner) return;
        if (dealer == null || !dealer.IsPlayer) return;
        // Compares the incoming amount, as passed to this hook, with current HP: with 5 HP a 5
        // damage hit goes on and a 4 damage hit returns.
        if (amount < target.CurrentHp) return;

        var player = dealer.Player;
        if (player != null && player.HasOpenPotionSlots)
        {
            // Failures while procuring are swallowed so the animation step still runs.
            try
            {
                await ProcurePotionByMonsterType(player, Owner);
            }
            catch { }
        }

        if (_die1Playing)
        {
            return;
        }

        var monster = Owner.Monster;
        if (monster is EVREVEL.Scripts.Monsters.Cola ||
            monster is EVREVEL.Scripts.Monsters.Fries ||
            monster is EVREVEL.Scripts.Monsters.Hamburger ||
            monster is EVREVEL.Scripts.Monsters.SpicyWings)
        {
            _die1Playing = true;
            try
            {
                var combatState = Owner.CombatState;
                if (combatState != null)
                {
                    foreach (var creature in combatState.Creatures)
                    {
                        if (creature.IsAlive && creature.Monster is EVREVEL.Scripts.Monsters.Mljlboss)
                        {
                            // Only the first living Mljlboss is considered; if its node is missing
                            // or not in the scene tree, the animation is skipped.
                            var creatureNode = creature.GetCreatureNode();
                            if (creatureNode == null || !creatureNode.IsInsideTree())
                            {
                                break;
                            }
                            await CreatureCmd.TriggerAnim(creature, "die1", 0.1f);
                            break;
                        }
                    }
                }
            }
            catch { }
            finally
            {
                // Reset in finally so an exception or an early break cannot leave the flag set and
                // block later animations.
                _die1Playing = false;
            }
        }
    }
}
