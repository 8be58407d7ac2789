/*
 * Declares a numeric dynamic variable keyed "EVREVEL-Yqxh", with the upper-cased key exposed as
 * LocKey.
 */
using MegaCrit.Sts2.Core.Localization.DynamicVars;

namespace EVREVEL.Scripts.DynamicVars;

public class YqxhVar(decimal baseValue) : DynamicVar(Key, baseValue)
{
    public static readonly string LocKey = Key.ToUpperInvariant();
    public const string Key = "EVREVEL-Yqxh";
}
