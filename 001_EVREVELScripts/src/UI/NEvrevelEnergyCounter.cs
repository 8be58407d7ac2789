using MegaCrit.Sts2.Core.Nodes.Combat;

namespace EVREVEL.Scripts.UI;

public partial class NEvrevelEnergyCounter : NEnergyCounter
{
}
