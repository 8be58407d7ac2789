using MegaCrit.Sts2.Core.Entities.Cards;

namespace Brinovik.BrinovikCode.Extensions;

/// <summary>
/// 纽娜的自定义关键词，取 CardKeyword 定义范围之外的固定值，宿主不会给它们附加任何效果。
/// Each card that carries one does the work itself: VirtualImage cards take themselves out of
/// combat at the end of OnPlay, Automatic cards play themselves from the exhaust pile in
/// BeforeHandDraw. Tarot is only shown as a hover tip.
/// </summary>
public static class BrinovikKeyword
{
    /// <summary>虚影</summary>
    public static readonly CardKeyword VirtualImage = (CardKeyword)1001;

    /// <summary>自动</summary>
    public static readonly CardKeyword Automatic = (CardKeyword)1002;

    /// <summary>塔罗</summary>
    public static readonly CardKeyword Tarot = (CardKeyword)1003;
}
