/*
 * Defines a common potion that removes up to 10 Mlyq stacks from a targeted player by applying a
 * negative amount of that power, sourced from the potion's owner.
 */
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using MegaCrit.Sts2.Core.Entities.Potions;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using System.Linq;

namespace EVREVEL.Scripts.Potions;

[RegisterPotion(typeof(EvrevelPotionPool))]
public class Mlqxys : ModPotionTemplate
{
    private const int CurseReduce = 10;

    public override PotionRarity Rarity => PotionRarity.Common;
    public override PotionUsage Usage => PotionUsage.CombatOnly;
    public override TargetType TargetType => TargetType.AnyPlayer;

    public override PotionAssetProfile AssetProfile => new(
        ImagePath: "res://EVREVEL/ui/potions/mlqxys.png",
        OutlinePath: "res://EVREVEL/ui/potions/mlqxys.png"
    );

    protected override IEnumerable<DynamicVar> CanonicalVars => Array.Empty<DynamicVar>();

    protected override async Task OnUse(PlayerChoiceContext choiceContext, Creature? target)
    {
        if (target == null) return;

        int currentCurse = target.GetPowerAmount<Mlyq>();
        // Capping at the current count keeps the reduction from going below zero stacks: 25 Mlyq
        // removes 10, and 7 Mlyq removes 7.
        int toReduce = Math.Min(CurseReduce, currentCurse);

        // With no Mlyq present, toReduce is 0 and no apply call is made.
        if (toReduce > 0)
        {
            await PowerCmd.Apply<Mlyq>(choiceContext, target, -toReduce, Owner.Creature, null);
        }
    }
}
