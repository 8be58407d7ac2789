/*
 * Hooks the secondary-resource system to change how the owner's mana behaves. The maximum is
 * raised to int.MaxValue, and every gain is refused unless it comes from a Mlhddl card. Requests
 * for other resources or other players pass through unchanged.
 */
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Models;
using EVREVEL.Scripts.Cards;
using EVREVEL.Scripts.Keywords;
using STS2RitsuLib.Combat.DrawPiles;
using STS2RitsuLib.Combat.SecondaryResources;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Localization.Keywords;
using STS2RitsuLib.Models.Capabilities.DynamicVars;
using STS2RitsuLib.Scaffolding.Content;
using STS2RitsuLib.Scaffolding.Vfx;

namespace EVREVEL.Scripts.Powers;
[RegisterPower]
public class Mlhddlpower : ModPowerTemplate, ISecondaryResourceHookListener
{
    public override PowerType Type => PowerType.Buff;

    public override PowerStackType StackType => PowerStackType.Multi;

    public override PowerAssetProfile AssetProfile => new PowerAssetProfile(
        IconAssetPath: "res://EVREVEL/ui/powers/mlhddlpower.png", 
        BigIconAssetPath: "res://EVREVEL/ui/powers/mlhddlpower.png"
    );

    public decimal ModifyMaxSecondaryResource(
        SecondaryResourceMaxContext context,
        decimal amount)
    {
        // Only the mana resource of this power's owner is affected; everything else keeps the
        // incoming maximum.
        if (context.Definition.Id != ManaConstants.FullId)
            return amount;

        if (context.Player?.Creature != Owner)
            return amount;

        // The stack amount plays no part, so any number of stacks gives the same uncapped maximum.
        return int.MaxValue;
    }

    public bool ShouldGainSecondaryResource(
        SecondaryResourceContext context,
        decimal amount)
    {
        if (context.Definition.Id != ManaConstants.FullId)
            return true;

        if (context.Player?.Creature != Owner)
            return true;

        // A Mlhddl card is the only source allowed through. Other cards, sources that are not
        // cards, and a null source are all refused.
        if (context.Source is CardModel card && card is Mlhddl)
            return true;

        return false;
    }
    
}
