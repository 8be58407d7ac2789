/*
 * Uncommon relic in the EVREVEL relic pool, gated by RequireEpoch on EVREVELCardEpoch, with no
 * dynamic variables and one image used for its icon, outline and big icon. It overrides no hooks.
 */
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Relics;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using EVREVEL.Scripts.Timeline;
using EVREVEL.Scripts.Pools;
using System.Collections.Generic;

namespace EVREVEL.Scripts.Relics
{
    /// <summary>
    /// 遗愿
    /// </summary>
    [RegisterRelic(typeof(EvrevelRelicPool))]
    [RequireEpoch(typeof(EVREVELCardEpoch))]
    public class Mlgyez : ModRelicTemplate
    {
        public override RelicRarity Rarity => RelicRarity.Uncommon;

        /// <summary>
        /// Empty, so the relic text has no dynamic values to fill in.
        /// </summary>
        protected override IEnumerable<DynamicVar> CanonicalVars => [];

        public override RelicAssetProfile AssetProfile => new(
            IconPath: "res://EVREVEL/ui/relics/mlgyez.png",
            IconOutlinePath: "res://EVREVEL/ui/relics/mlgyez.png",
            BigIconPath: "res://EVREVEL/ui/relics/mlgyez.png"
        );
    }
}
