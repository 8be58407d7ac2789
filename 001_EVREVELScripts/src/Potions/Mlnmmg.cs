/*
 * Defines an event-rarity potion that can target anyone and acts by side: a player target gains 15
 * max HP and 5 Poison, and a monster gains 45 max HP and 15 Poison. The amounts sit in private
 * constants and no dynamic vars are exposed, so any text describing them must be kept in step by
 * hand.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Potions;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models.Powers;
using STS2RitsuLib.Combat.CardTargeting;
using EVREVEL.Scripts.Pools;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Potions;

[RegisterPotion(typeof(EvrevelPotionPool))]
public class Mlnmmg : ModPotionTemplate
{
    private const int FriendlyMaxHpIncrease = 15;
    private const int FriendlyPoisonAmount = 5;
    private const int EnemyMaxHpIncrease = 45;
    private const int EnemyPoisonAmount = 15;

    public override PotionRarity Rarity => PotionRarity.Event;
    public override PotionUsage Usage => PotionUsage.CombatOnly;
    public override TargetType TargetType => CustomTargetType.Anyone;

    protected override IEnumerable<DynamicVar> CanonicalVars => Array.Empty<DynamicVar>();
    
    public override PotionAssetProfile AssetProfile => new(
        ImagePath: "res://EVREVEL/ui/potions/mlnmmg.png",
        OutlinePath: "res://EVREVEL/ui/potions/mlnmmg.png"
    );

    protected override async Task OnUse(PlayerChoiceContext choiceContext, Creature? target)
    {
        if (target == null) return;

        // A target that is neither a player nor a monster matches neither branch, so the potion
        // does nothing to it.
        if (target.IsPlayer)
        {
            // 对我方：最大生命+15，中毒5
            await CreatureCmd.GainMaxHp(target, FriendlyMaxHpIncrease);
            // Max HP is raised before Poison is applied, and the potion's owner is recorded as the
            // Poison source.
            await PowerCmd.Apply<PoisonPower>(choiceContext, target, FriendlyPoisonAmount, Owner.Creature, null);
        }
        else if (target.IsMonster)
        {
            // 对敌方：最大生命+45，中毒15
            await CreatureCmd.GainMaxHp(target, EnemyMaxHpIncrease);
            await PowerCmd.Apply<PoisonPower>(choiceContext, target, EnemyPoisonAmount, Owner.Creature, null);
        }
    }
}
