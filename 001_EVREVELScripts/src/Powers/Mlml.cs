using MegaCrit.Sts2.Core.Entities.Powers;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Powers;

/// <summary>
/// The visible mana power, applied once when the owner's mana first rises above 0 (Mlsmmz, Mlyw).
/// </summary>
[RegisterPower]
public class Mlml : ModPowerTemplate
{
    public override PowerType Type => PowerType.Buff;

    public override PowerStackType StackType => PowerStackType.Single;

    public override PowerAssetProfile AssetProfile => new(
        "res://EVREVEL/ui/powers/mlml.png",
        "res://EVREVEL/ui/powers/mlml.png");
}
