using MegaCrit.Sts2.Core.Models;

namespace Brinovik.BrinovikCode.Charaters;

/// <summary>
/// 纽娜（Brinovik）的遗物池：每个 BrinovikRelics 子类都通过 [Pool] 加入这里。
/// </summary>
public class BrinovikRelicPool : RelicPoolModel
{
}
