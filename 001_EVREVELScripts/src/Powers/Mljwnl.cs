using MegaCrit.Sts2.Core.Entities.Powers;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Powers;

/// <summary>
/// Granted by the power card Mljw, 3 stacks or 5 when upgraded (a stack count; it does nothing by itself).
/// </summary>
[RegisterPower]
public class Mljwnl : ModPowerTemplate
{
    public override PowerType Type => PowerType.Buff;

    public override PowerStackType StackType => PowerStackType.Counter;

    public override PowerAssetProfile AssetProfile => new(
        "res://EVREVEL/ui/powers/mljwnl.png",
        "res://EVREVEL/ui/powers/mljwnl.png");
}
