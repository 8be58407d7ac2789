using MegaCrit.Sts2.Core.Entities.Powers;

namespace Brinovik.BrinovikCode.Powers;

/// <summary>
/// Applied to its owner by Tiheera, one stack per play.
/// Nothing in the code gives it an effect, so it only carries its amount; stacks add up.
/// </summary>
public sealed class Tiheera_Power : Brinovik_Power
{
    public override PowerType Type => PowerType.Buff;
    public override PowerStackType StackType => PowerStackType.Counter;
    public override string CustomPackedIconPath => "res://Brinovik/Images/Powers/Tiheera-P.png";
    public override string CustomBigIconPath => "res://Brinovik/Images/Powers/Tiheera-P.png";
}
