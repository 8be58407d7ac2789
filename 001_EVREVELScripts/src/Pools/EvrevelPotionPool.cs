/*
 * Defines a potion pool whose only overrides are the small and large energy icon paths and the
 * "evrevel" energy color name.
 */
using MegaCrit.Sts2.Core.Models;
using STS2RitsuLib.Scaffolding.Content;
using MegaCrit.Sts2.Core.Models.Characters;

namespace EVREVEL.Scripts.Pools;

/// <summary>
/// 药水池
/// </summary>
public class EvrevelPotionPool : TypeListPotionPoolModel
{
    public override string TextEnergyIconPath => $"res://EVREVEL/ui/mlnltbsmall.png";

    public override string BigEnergyIconPath => $"res://EVREVEL/ui/mlnltbbig.png";
    
    public override string EnergyColorName => "evrevel";
}
