/*
 * A combat-only event potion that reacts differently depending on which creature it is used on.
 * OnUse gives the target 10 Vigor credited to the user's creature. On a monster with WantCola, it
 * also removes WantCola and Rage and grants Satisfied. On an Mljlboss it wraps the effect in
 * animations and adds JelHunger. When the user drinks it, max HP grows for each FoodTemptation
 * card in hand. Each command is awaited before the next, so the effects resolve in the order
 * written.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Potions;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using EVREVEL.Scripts.Cards;
using EVREVEL.Scripts.Powers;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Potions;

[RegisterPotion(typeof(Pools.EvrevelPotionPool))]
public class ColaPotion : ModPotionTemplate
{
	public override PotionRarity Rarity => PotionRarity.Event;
	public override PotionUsage Usage => PotionUsage.CombatOnly;
    /// <summary>
    /// The self-drink branch at the end of OnUse can only run if this target type lets the user
    /// pick their own creature.
    /// </summary>
    public override MegaCrit.Sts2.Core.Entities.Cards.TargetType TargetType => global::STS2RitsuLib.Combat.CardTargeting.CustomTargetType.Anyone;
	protected override IEnumerable<DynamicVar> CanonicalVars => System.Array.Empty<DynamicVar>();

    public override PotionAssetProfile AssetProfile =>
        new("res://EVREVEL/ui/potions/cola_potion.png",
            "res://EVREVEL/ui/potions/cola_potion.png");

    protected override async Task OnUse(PlayerChoiceContext choiceContext, Creature? target)
    {
        if (target == null) return;
        
        // This is decided once, before anything else, so the entry animation plays before Vigor is
        // applied and the matching finish animation plays after all powers change.
        bool isJiaolong = target.Monster is EVREVEL.Scripts.Monsters.Mljlboss;
        
        if (isJiaolong)
        {
            await CreatureCmd.TriggerAnim(target, "js1", 0.1f);
            await Cmd.Wait(1f);
        }
        
        await PowerCmd.Apply<MegaCrit.Sts2.Core.Models.Powers.VigorPower>(
            choiceContext, target, 10, Owner.Creature, null);

        bool isCorrectFeed = false;
        // Having WantCola is what opens this block. Rage is removed here even if the WantCola
        // lookup returns null, but Satisfied is granted only after WantCola was actually removed.
        if (target.IsMonster && target.HasPower<EVREVEL.Scripts.Powers.WantCola>())
        {
            var wantCola = target.GetPower<EVREVEL.Scripts.Powers.WantCola>();
            if (wantCola != null)
            {
                await PowerCmd.Remove(wantCola);
                isCorrectFeed = true;
            }
            
            if (target.HasPower<EVREVEL.Scripts.Powers.Rage>())
            {
                var rage = target.GetPower<EVREVEL.Scripts.Powers.Rage>();
                if (rage != null)
                {
                    await PowerCmd.Remove(rage);
                }
            }
        }

        if (isCorrectFeed)
        {
            await PowerCmd.Apply<Powers.Satisfied>(choiceContext, target, 1, Owner.Creature, null);
        }

        if (isJiaolong)
        {
            await PowerCmd.Apply<EVREVEL.Scripts.Powers.JelHunger>(choiceContext, target, 1, Owner.Creature, null);
            
            bool hasRage = target.HasPower<EVREVEL.Scripts.Powers.Rage>();
            bool hasFull = target.HasPower<EVREVEL.Scripts.Powers.Full>();
            // Full outranks Rage. This is read after Rage may have been removed above, so a
            // correctly fed target without Full plays dj1 rather than dj2.
            string animName = hasFull ? "dj3" : (hasRage ? "dj2" : "dj1");
            await CreatureCmd.TriggerAnim(target, animName, 0.1f);
        }

        if (target == Owner.Creature)
        {
            var player = Owner;
            if (player != null)
            {
                var handCards = PileType.Hand.GetPile(player).Cards;
                int temptationCount = 0;
                foreach (var card in handCards)
                {
                    if (card is Cards.FoodTemptation)
                    {
                        temptationCount++;
                    }
                }
                if (temptationCount > 0)
                {
                    // Each FoodTemptation in hand is worth 2 max HP, so three in hand give 6. With
                    // none, no max HP command is issued.
                    int hpGain = temptationCount * 2;
                    await CreatureCmd.GainMaxHp(target, hpGain);
                }
            }
        }
    }
}
