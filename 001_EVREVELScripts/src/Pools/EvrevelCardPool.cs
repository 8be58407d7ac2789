/*
 * Sets how the evrevel card pool looks: its title and energy color name, small and large energy
 * icons, a pink outline and deck-entry color, and a frame material; the pool is not colorless.
 */
using Godot;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.Models;
using STS2RitsuLib.Scaffolding.Content;
using STS2RitsuLib.Utils;
using Range = System.Range;

namespace EVREVEL.Scripts.Pools;

public class EvrevelCardPool : TypeListCardPoolModel
{
    public override string Title => "evrevel";

    public override string EnergyColorName => "evrevel";

    public override string TextEnergyIconPath => "res://EVREVEL/ui/mlnltbsmall.png";
    public override string BigEnergyIconPath => "res://EVREVEL/ui/mlnltbbig.png";

    public override Color EnergyOutlineColor => new("#ff6fbe");
    public override Color DeckEntryCardColor => new("#ff6fbe");

    /// <summary>
    /// Created once during static initialization and then returned on every read of
    /// PoolFrameMaterial.
    /// </summary>
    private static readonly Material? _poolFrameMaterial =
        MaterialUtils.CreateUnmodulatedHsvShaderMaterial();

    public override Material? PoolFrameMaterial => _poolFrameMaterial;

    public override bool IsColorless => false;
}
