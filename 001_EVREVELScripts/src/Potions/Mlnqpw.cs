/*
 * Defines an event-rarity, combat-only potion that applies 8 stacks of Mlsxnl to whichever
 * creature is picked, ally or enemy alike, with the potion's owner as the source.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Potions;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Pools;
using STS2RitsuLib.Combat.CardTargeting;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Potions;

[RegisterPotion(typeof(EvrevelPotionPool))]
public class Mlnqpw : ModPotionTemplate
{
    /// <summary>
    /// This count is passed straight to PowerCmd.Apply in OnUse.
    /// </summary>
    private const int ApplyAmount = 8;

    public override PotionRarity Rarity => PotionRarity.Event;
    public override PotionUsage Usage => PotionUsage.CombatOnly;
    public override TargetType TargetType => CustomTargetType.Anyone;
    
    public override PotionAssetProfile AssetProfile => new(
        ImagePath: "res://EVREVEL/ui/potions/mlnqpw.png",
        OutlinePath: "res://EVREVEL/ui/potions/mlnqpw.png"
    );

    /// <summary>
    /// No dynamic vars are exposed, so ApplyAmount is the only place the stack count is set.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars => Array.Empty<DynamicVar>();

    protected override async Task OnUse(PlayerChoiceContext choiceContext, Creature? target)
    {
        // With no target chosen, the potion does nothing.
        if (target == null) return;

        // 对我方和敌方都生效，施加8层 Mlsxnl
        await PowerCmd.Apply<Mlsxnl>(choiceContext, target, ApplyAmount, Owner.Creature, null);
    }
}
