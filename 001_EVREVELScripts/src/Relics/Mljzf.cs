/*
 * Common relic that, on entering any combat room, flashes and applies 5 Mlgcjz power to its
 * owner's creature, with the owner as the source. Its hover text also shows the Mlgcjz power tip.
 */
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Relics;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Rooms;
using EVREVEL.Scripts.Timeline;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using System.Collections.Generic;

namespace EVREVEL.Scripts.Relics
{
    [RegisterRelic(typeof(EvrevelRelicPool))]
    [RequireEpoch(typeof(EVREVELCardEpoch))]
    public class Mljzf : ModRelicTemplate
    {
        /// <summary>
        /// Amount applied once per combat-room entry.
        /// </summary>
        private const int MlgcjzIncrease = 5;

        public override RelicRarity Rarity => RelicRarity.Common;

        protected override IEnumerable<DynamicVar> CanonicalVars => [];

        public override RelicAssetProfile AssetProfile => new(
            IconPath: "res://EVREVEL/ui/relics/mljzf.png",
            IconOutlinePath: "res://EVREVEL/ui/relics/mljzf.png",
            BigIconPath: "res://EVREVEL/ui/relics/mljzf.png"
        );

        /// <summary>
        /// Adds the Mlgcjz power tip beside the relic's own text.
        /// </summary>
        protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
        [
            HoverTipFactory.FromPower<Mlgcjz>()
        ];

        public override async System.Threading.Tasks.Task AfterRoomEntered(MegaCrit.Sts2.Core.Rooms.AbstractRoom room)
        {
            if (room is CombatRoom)
            {
                Flash();
                // Made fresh here because the room-entered hook supplies no choice context.
                ThrowingPlayerChoiceContext choiceContext = new ThrowingPlayerChoiceContext();
                await MegaCrit.Sts2.Core.Commands.PowerCmd.Apply<Powers.Mlgcjz>(
                    choiceContext,
                    Owner.Creature,
                    MlgcjzIncrease,
                    Owner.Creature,
                    null
                );
            }
        }
    }
}
