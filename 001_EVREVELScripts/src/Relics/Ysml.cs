/*
 * Ysml registers an uncommon relic in EvrevelRelicPool. It uses one image for its icon, outline
 * and big icon, and it has no behaviour of its own.
 */
using EVREVEL.Scripts.Pools;
using MegaCrit.Sts2.Core.Entities.Relics;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Relics;

[RegisterRelic(typeof(EvrevelRelicPool))]
public class Ysml : ModRelicTemplate
{
    public override RelicRarity Rarity => RelicRarity.Uncommon;

    public override RelicAssetProfile AssetProfile => new(
        IconPath: "res://EVREVEL/ui/relics/ysml.png",
        IconOutlinePath: "res://EVREVEL/ui/relics/ysml.png",
        BigIconPath: "res://EVREVEL/ui/relics/ysml.png"
    );
}
