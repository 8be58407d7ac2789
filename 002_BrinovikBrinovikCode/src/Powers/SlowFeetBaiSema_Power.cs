using MegaCrit.Sts2.Core.Entities.Powers;

namespace Brinovik.BrinovikCode.Powers;

/// <summary>
/// Applied to its owner by Expansion_Slow_Feet_Bai_Sema, with the card's PoisonPerTurn as its amount.
/// The card's hover tips name Vulnerable, Weak, Poison, Doom and Curse_Power; no code says how.
/// Nothing in the code gives it an effect, so it only carries its amount; stacks add up.
/// </summary>
public sealed class SlowFeetBaiSema_Power : Brinovik_Power
{
    public override PowerType Type => PowerType.Buff;
    public override PowerStackType StackType => PowerStackType.Counter;
    public override string CustomPackedIconPath => "res://Brinovik/Images/Powers/SlowFeetBaiSema-P.png";
    public override string CustomBigIconPath => "res://Brinovik/Images/Powers/SlowFeetBaiSema-P.png";
}
