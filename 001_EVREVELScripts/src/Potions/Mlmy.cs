/*
 * Defines a common, combat-only potion aimed at any player. Using it heals the chosen creature by
 * the amount held in its Heal dynamic var, then applies 5 stacks of Mlyq to it, with the potion's
 * owner as the source.
 */
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Potions;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Potions;

[RegisterPotion(typeof(EvrevelPotionPool))]
public class Mlmy : ModPotionTemplate
{
    public override PotionRarity Rarity => PotionRarity.Common;
    public override PotionUsage Usage => PotionUsage.CombatOnly;
    public override TargetType TargetType => TargetType.AnyPlayer;

    public override PotionAssetProfile AssetProfile => new(
        ImagePath: "res://EVREVEL/ui/potions/mlmy.png",
        OutlinePath: "res://EVREVEL/ui/potions/mlmy.png"
    );

    /// <summary>
    /// The heal amount is kept here rather than in a constant, and OnUse reads it back through
    /// DynamicVars.Heal, so editing this value changes both the shown heal and the applied heal.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new HealVar(20m)
    ];

    protected override async Task OnUse(PlayerChoiceContext choiceContext, Creature? target)
    {
        if (target == null) return;

        // Heal 20
        await CreatureCmd.Heal(target, DynamicVars.Heal.BaseValue, true);

        // Apply 5 stacks of Mlyq
        await PowerCmd.Apply<Mlyq>(choiceContext, target, 5m, Owner.Creature, null);
    }
}
