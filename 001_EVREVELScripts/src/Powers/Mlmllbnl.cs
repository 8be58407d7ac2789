using MegaCrit.Sts2.Core.Entities.Powers;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Powers;

/// <summary>
/// Granted by Mlmllb and Mlyqzb; cards check whether the owner has it (it does nothing by itself).
/// </summary>
[RegisterPower]
public class Mlmllbnl : ModPowerTemplate
{
    public override PowerType Type => PowerType.Buff;

    public override PowerStackType StackType => PowerStackType.Counter;

    public override PowerAssetProfile AssetProfile => new(
        "res://EVREVEL/ui/powers/mlmllbnl.png",
        "res://EVREVEL/ui/powers/mlmllbnl.png");
}
