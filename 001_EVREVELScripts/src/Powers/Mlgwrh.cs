/*
 * Debuff that holds an amount of Strength to give back. At the end of its owner's side's turn, it
 * applies Strength equal to its amount to the owner and then removes itself. Removal by any other
 * route also gives the Strength back, through AfterRemoved.
 */
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Models.Powers;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Powers;
[RegisterPower]
public class Mlgwrh : ModPowerTemplate
{
    public override PowerType Type => PowerType.Debuff;

    public override PowerStackType StackType => PowerStackType.Single;

    public override PowerAssetProfile AssetProfile => new PowerAssetProfile(
        IconAssetPath: "res://EVREVEL/ui/powers/mlgwrh.png", 
        BigIconAssetPath: "res://EVREVEL/ui/powers/mlgwrh.png"
    );
        /// <summary>
        /// Set on the first restore and never cleared, so Strength is given back at most once per
        /// instance. This stops the removal that follows the turn-end restore from applying it a
        /// second time.
        /// </summary>
        private bool _isRestoring = false;
        
    public override async Task BeforeSideTurnEnd(
        PlayerChoiceContext choiceContext,
        CombatSide side,
        IEnumerable<Creature> participants)
    {
        // Turn ends of the opposing side are ignored.
        if (side != Owner.Side)
            return;
        
       
        await RestoreStrength(choiceContext);
        
        await PowerCmd.Remove(this);
    }
    
    public override async Task AfterRemoved(Creature? oldOwner)
    {
        // AfterRemoved receives no choice context, so one is created here.
        var choiceContext = new ThrowingPlayerChoiceContext();
        await RestoreStrength(choiceContext);
    }
    
    private async Task RestoreStrength(PlayerChoiceContext choiceContext)
    {
        if (_isRestoring)
            return;
        
        _isRestoring = true;
        
        // With Amount 2, the owner gains 2 Strength. Zero or less applies nothing, but the flag is
        // still set.
        int strengthReduction = Amount;
        if (strengthReduction > 0)
        {
            await PowerCmd.Apply<StrengthPower>(
                choiceContext,
                Owner,
                strengthReduction,
                Owner,
                null
            );
        }
    }
}
