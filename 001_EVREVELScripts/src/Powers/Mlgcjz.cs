/*
 * Declares a single-stack buff with its icon paths and no hooks of its own; the class defines only
 * its type and stacking.
 */
using MegaCrit.Sts2.Core.Entities.Powers;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Powers;
[RegisterPower]
public class Mlgcjz : ModPowerTemplate
{
    public override PowerType Type => PowerType.Buff;

    public override PowerStackType StackType => PowerStackType.Single;

    public override PowerAssetProfile AssetProfile => new PowerAssetProfile(
        IconAssetPath: "res://EVREVEL/ui/powers/mlgcjz.png", 
        BigIconAssetPath: "res://EVREVEL/ui/powers/mlgcjz.png"
    );
}
