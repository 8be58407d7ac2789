/*
 * Declares a numeric dynamic variable keyed "EVREVEL-Edbh" that attaches a shared hover tooltip
 * when it is constructed.
 */
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using STS2RitsuLib.Cards.DynamicVars;

namespace EVREVEL.Scripts.DynamicVars;

public class EdbhVar : DynamicVar
{
    public static readonly string LocKey = Key.ToUpperInvariant();

    public const string Key = "EVREVEL-Edbh";

    public EdbhVar(decimal baseValue) : base(Key, baseValue)
    {
        // Passes the upper-cased LocKey, not Key itself, to the tooltip.
        this.WithSharedTooltip(LocKey, "static_hover_tips");
    }
}
