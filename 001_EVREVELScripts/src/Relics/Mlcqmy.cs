/*
 * Relic that, whenever a positive amount of the Mlyq power is added to its owner's creature,
 * flashes and applies that same amount of Mlyq to the creature again. The _isApplying flag is
 * raised around the Apply call, so if that call raises this hook again, the nested call returns
 * early instead of repeating.
 */
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Relics;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Rewards.ObtainedReward;
using MegaCrit.Sts2.Core.Odds;
using MegaCrit.Sts2.Core.Rooms;
using EVREVEL.Scripts.Timeline;
using EVREVEL.Scripts.Pools;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EVREVEL.Scripts.Relics
{
    /// <summary>
    /// 青玉鱿
    /// </summary>
    [RegisterRelic(typeof(EvrevelRelicPool))]
    [RequireEpoch(typeof(EVREVELAct1Epoch))]
    public class Mlcqmy : ModRelicTemplate
    {
        public override RelicRarity Rarity => RelicRarity.Event;

        protected override IEnumerable<DynamicVar> CanonicalVars => [];

        public override RelicAssetProfile AssetProfile => new(
            IconPath: "res://EVREVEL/ui/relics/mlcqmy.png",
            IconOutlinePath: "res://EVREVEL/ui/relics/mlcqmy.png",
            BigIconPath: "res://EVREVEL/ui/relics/mlcqmy.png"
        );

        /// <summary>
        /// Set only while the extra Mlyq is being applied; while true, every Mlyq change is
        /// ignored, so each gain is doubled once rather than again and again.
        /// </summary>
        private bool _isApplying = false;
    public override async Task AfterPowerAmountChanged(PlayerChoiceContext choiceContext, PowerModel power, decimal amount, MegaCrit.Sts2.Core.Entities.Creatures.Creature? applier, CardModel? cardSource)
        {
            if (_isApplying) return;
            if (power is not EVREVEL.Scripts.Powers.Mlyq) return;
            if (power.Owner != Owner.Creature) return;
            // Losses and zero changes do nothing; e.g. gaining 3 Mlyq leads to 3 more, 6 in total.
            if (amount <= 0) return;
            _isApplying = true;
            Flash();
            await MegaCrit.Sts2.Core.Commands.PowerCmd.Apply<EVREVEL.Scripts.Powers.Mlyq>(
                choiceContext,
                [Owner.Creature],
                amount,
                applier,
                null
            );
            _isApplying = false;
        }
    }
}
