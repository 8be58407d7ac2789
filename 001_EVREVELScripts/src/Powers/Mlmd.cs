using MegaCrit.Sts2.Core.Entities.Powers;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Powers;

/// <summary>
/// Numbness: a stack count that cards read, spend and remove (it does nothing by itself).
/// </summary>
[RegisterPower]
public class Mlmd : ModPowerTemplate
{
    public override PowerType Type => PowerType.Debuff;

    public override PowerStackType StackType => PowerStackType.Counter;

    public override PowerAssetProfile AssetProfile => new(
        "res://EVREVEL/ui/powers/mlmd.png",
        "res://EVREVEL/ui/powers/mlmd.png");
}
