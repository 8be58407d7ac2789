/*
 * Defines an event-rarity potion that can target anyone and acts by side: a player target receives
 * 3 stacks of Mlgcjz and a monster receives 1 stack of SlowPower, both sourced from the potion's
 * owner.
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
using EVREVEL.Scripts.Powers;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Potions;

[RegisterPotion(typeof(EvrevelPotionPool))]
public class Mlzdys : ModPotionTemplate
{
    public override PotionRarity Rarity => PotionRarity.Event;
    public override PotionUsage Usage => PotionUsage.CombatOnly;
    public override TargetType TargetType => CustomTargetType.Anyone;

    public override PotionAssetProfile AssetProfile => new(
        ImagePath: "res://EVREVEL/ui/potions/mlzdys.png",
        OutlinePath: "res://EVREVEL/ui/potions/mlzdys.png"
    );

    /// <summary>
    /// The stack counts are literals in OnUse and no dynamic vars are exposed, so they must be
    /// changed there.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars => Array.Empty<DynamicVar>();

    protected override async Task OnUse(PlayerChoiceContext choiceContext, Creature? target)
    {
        if (target == null) return;

        // A creature that is neither a player nor a monster matches neither branch and receives
        // nothing.
        if (target.IsPlayer)
        {
            // 对我方：3层Mlgcjz
            await PowerCmd.Apply<Mlgcjz>(choiceContext, target, 3, Owner.Creature, null);
        }
        else if (target.IsMonster)
        {
            // 对敌方：1层SlowPower
            await PowerCmd.Apply<SlowPower>(choiceContext, target, 1m, Owner.Creature, null);
        }
    }
}
