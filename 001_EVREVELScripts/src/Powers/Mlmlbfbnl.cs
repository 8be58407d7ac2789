using MegaCrit.Sts2.Core.Entities.Powers;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Powers;

/// <summary>
/// Applied by Mlmlbf, which turns the owner's mana into Strength; it keeps the running total of
/// the Strength granted that way.
/// </summary>
[RegisterPower]
public class Mlmlbfbnl : ModPowerTemplate
{
    public override PowerType Type => PowerType.Buff;

    public override PowerStackType StackType => PowerStackType.Counter;

    public override PowerAssetProfile AssetProfile => new(
        "res://EVREVEL/ui/powers/mlmlbfbnl.png",
        "res://EVREVEL/ui/powers/mlmlbfbnl.png");

    /// <summary>The Strength Mlmlbf has granted while this power was on the owner.</summary>
    public int TotalStrength { get; private set; }

    public void AddTotalStrength(int amount) => TotalStrength += amount;
}
