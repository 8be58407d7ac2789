/*
 * Defines a rare relic in the mod's relic pool that has no behaviour of its own, only a rarity and
 * icons.
 */
using MegaCrit.Sts2.Core.Entities.Relics;
using EVREVEL.Scripts.Pools;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Relics;

[RegisterRelic(typeof(EvrevelRelicPool))]
public class Csbhkz : ModRelicTemplate
{
    public override RelicRarity Rarity => RelicRarity.Rare;

    /// <summary>
    /// All three icon slots reuse one image.
    /// </summary>
    public override RelicAssetProfile AssetProfile => new(
        IconPath: "res://EVREVEL/ui/relics/Csbhkz.png",
        IconOutlinePath: "res://EVREVEL/ui/relics/Csbhkz.png",
        PackedIconPath: "res://EVREVEL/ui/relics/Csbhkz.png"
    );
}
