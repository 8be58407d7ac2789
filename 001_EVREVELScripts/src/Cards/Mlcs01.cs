using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Cards;

/// <summary>
/// The lowest curse token of the Mlcs ladder: Mlnl1 shuffles one into the draw pile every turn
/// from 1 stack up (and puts one in hand at 2). It shares the ladder's traits (a Curse token with
/// Exhaust, Ethereal and Mlcf) and has no effect of its own.
/// </summary>
[RegisterCard(typeof(EvrevelCardPool))]
public class Mlcs01 : ModCardTemplate
{
    public override int MaxUpgradeLevel => 0;

    public override bool CanBeGeneratedInCombat => false;
    public override bool CanBeGeneratedByModifiers => false;

    public override IEnumerable<CardKeyword> CanonicalKeywords =>
        new[] { CardKeyword.Exhaust, CardKeyword.Ethereal, MyKeywords.Mlcf };

    protected override IEnumerable<DynamicVar> CanonicalVars => Array.Empty<DynamicVar>();

    public override CardAssetProfile AssetProfile => new(
        PortraitPath: "res://EVREVEL/ui/cards/mlcs01.png",
        FramePath: "res://EVREVEL/ui/kakuang/cscfk.png");

    public Mlcs01() : base(0, CardType.Curse, CardRarity.Token, TargetType.Self, false)
    {
    }
}
