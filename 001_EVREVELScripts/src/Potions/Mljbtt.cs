/*
 * Rare combat-only potion aimed at any player: it heals the target by the amount held in its Heal
 * dynamic variable, then applies 18 Vigor and 3 stacks of Mlyq, both with the owner's creature as
 * the source.
 */
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Potions;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models.Powers;
using STS2RitsuLib.Interop.AutoRegistration;
using EVREVEL.Scripts.Pools;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Potions;

[RegisterPotion(typeof(EvrevelPotionPool))]
public class Mljbtt : ModPotionTemplate
{
    public override PotionRarity Rarity => PotionRarity.Rare;

    public override PotionUsage Usage => PotionUsage.CombatOnly;

    public override TargetType TargetType => TargetType.AnyPlayer;

    public override PotionAssetProfile AssetProfile =>
        new("res://EVREVEL/ui/potions/mljbtt.png",
            "res://EVREVEL/ui/potions/mljbtt.png");

    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new HealVar(18)
    ];

    protected override async Task OnUse(PlayerChoiceContext choiceContext, Creature? target)
    {
        // With no target the potion does nothing at all.
        if (target == null) return;
        // The heal amount comes from BaseValue of the HealVar(18) in CanonicalVars, but the Vigor
        // amount below is a separate literal 18, so changing one does not change the other.
        await CreatureCmd.Heal(target, DynamicVars.Heal.BaseValue, true);
        await PowerCmd.Apply<VigorPower>(choiceContext, target, 18m, Owner.Creature, null);
        await PowerCmd.Apply<Powers.Mlyq>(choiceContext, target, 3m, Owner.Creature, null);
    }
}
