using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using EVREVEL.Scripts.Pools;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Cards;

/// <summary>
/// The draw-pile folder (抽牌堆) offered beside Mlspd (hand) and Mlqpd (discard) when a directed
/// rupture asks which pile to take cards from.
/// </summary>
[RegisterCard(typeof(EvrevelCardPool))]
public class Mlcpd : ModCardTemplate
{
    public override int MaxUpgradeLevel => 0;

    public override bool CanBeGeneratedInCombat => false;
    public override bool CanBeGeneratedByModifiers => false;

    protected override IEnumerable<DynamicVar> CanonicalVars => Array.Empty<DynamicVar>();

    public override CardAssetProfile AssetProfile => new(
        PortraitPath: "res://EVREVEL/ui/cards/mlcpd.png",
        FramePath: "res://EVREVEL/ui/kakuang/skill.png");

    public Mlcpd() : base(-1, CardType.Status, CardRarity.Status, TargetType.None, false)
    {
    }
}
