using MegaCrit.Sts2.Core.Entities.Powers;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Powers;

/// <summary>
/// Put by Mlhfly on each enemy it hits past block (a stack count; it does nothing by itself).
/// </summary>
[RegisterPower]
public class Mljqzs : ModPowerTemplate
{
    public override PowerType Type => PowerType.Debuff;

    public override PowerStackType StackType => PowerStackType.Counter;

    public override PowerAssetProfile AssetProfile => new(
        "res://EVREVEL/ui/powers/mljqzs.png",
        "res://EVREVEL/ui/powers/mljqzs.png");
}
