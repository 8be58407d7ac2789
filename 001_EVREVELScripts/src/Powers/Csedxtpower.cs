/*
 * Registered variant of CsedxtpowerBase whose tentacle transform yields non-upgraded starter
 * cards.
 */
using STS2RitsuLib.Interop.AutoRegistration;

namespace EVREVEL.Scripts.Powers;

[RegisterPower]
public sealed class Csedxtpower : CsedxtpowerBase
{
    protected override bool TransformIntoUpgradedStarterCards => false;
}
