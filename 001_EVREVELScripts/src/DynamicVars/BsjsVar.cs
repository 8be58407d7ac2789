/*
 * Declares a numeric dynamic variable keyed "EVREVEL-Bsjs", with the upper-cased key exposed as
 * LocKey.
 */
using MegaCrit.Sts2.Core.Localization.DynamicVars;

namespace EVREVEL.Scripts.DynamicVars;

public class BsjsVar(decimal baseValue) : DynamicVar(Key, baseValue)
{
    public static readonly string LocKey = Key.ToUpperInvariant();
    public const string Key = "EVREVEL-Bsjs";
}
