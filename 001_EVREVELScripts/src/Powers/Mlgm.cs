/*
 * Buff that turns each gain of the owner's Mlyq power into the same amount of mana, flashing its
 * icon when it triggers.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Powers;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Powers;
[RegisterPower]
public class Mlgm : ModPowerTemplate
{
    public override PowerType Type => PowerType.Buff;

    public override PowerStackType StackType => PowerStackType.Multi;

    public override PowerAssetProfile AssetProfile => new PowerAssetProfile(
        IconAssetPath: "res://EVREVEL/ui/powers/mlgm.png", 
        BigIconAssetPath: "res://EVREVEL/ui/powers/mlgm.png"
    );
    
    public override async Task AfterPowerAmountChanged(
        PlayerChoiceContext choiceContext,
        PowerModel power,
        decimal amount,
        Creature? applier,
        CardModel? cardSource)
    {
        // Losses, zero changes, other creatures' powers and any power other than Mlyq are all
        // ignored.
        if (amount <= decimal.Zero)
            return;
        
        if (power.Owner != Owner)
            return;
        
        if (power is not Mlyq)
            return;

        Flash();
            
        decimal manaGain = amount;
        
        if (manaGain > 0)
        {
            // The cast truncates, so a gain of 2.5 yields 2 mana.
            await ManaConstants.GainMana(Owner.Player, (int)manaGain);
        }

    }
}
