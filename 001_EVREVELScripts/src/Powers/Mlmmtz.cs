using MegaCrit.Sts2.Core.Entities.Powers;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Powers;

/// <summary>
/// A percentage that cards only lower toward a target (Mlzbac: 50 or 30; Mldr03: 90 or 75); a stack count.
/// </summary>
[RegisterPower]
public class Mlmmtz : ModPowerTemplate
{
    public override PowerType Type => PowerType.Buff;

    public override PowerStackType StackType => PowerStackType.Counter;

    public override PowerAssetProfile AssetProfile => new(
        "res://EVREVEL/ui/powers/mlmmtz.png",
        "res://EVREVEL/ui/powers/mlmmtz.png");
}
