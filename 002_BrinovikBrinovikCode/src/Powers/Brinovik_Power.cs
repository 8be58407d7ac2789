using BaseLib.Abstracts;

using Godot;

using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization;

namespace Brinovik.BrinovikCode.Powers
{
    /// <summary>
    /// 所有自定义Power的基类
    /// </summary>
    public abstract class Brinovik_Power : CustomPowerModel
    {
    }
}
