/*
 * Defines a relic pool that overrides only the small and large energy icon paths and the "evrevel"
 * energy color name.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Pools;

/// <summary>
/// 遗物池
/// </summary>
public class EvrevelRelicPool : TypeListRelicPoolModel
{
    public override string TextEnergyIconPath => $"res://EVREVEL/ui/mlnltbsmall.png";

    public override string BigEnergyIconPath => $"res://EVREVEL/ui/mlnltbbig.png";
    
    public override string EnergyColorName => "evrevel";
}
