using MegaCrit.Sts2.Core.Entities.Powers;

namespace Brinovik.BrinovikCode.Powers;

/// <summary>
/// Applied to its owner by Wish_Stars, one stack per play.
/// Nothing in the code gives it an effect, so it only carries its amount; stacks add up.
/// </summary>
public sealed class Wish_Stars_Power : Brinovik_Power
{
    public override PowerType Type => PowerType.Buff;
    public override PowerStackType StackType => PowerStackType.Counter;
    public override string CustomPackedIconPath => "res://Brinovik/Images/Powers/WishStars-P.png";
    public override string CustomBigIconPath => "res://Brinovik/Images/Powers/WishStars-P.png";
}
