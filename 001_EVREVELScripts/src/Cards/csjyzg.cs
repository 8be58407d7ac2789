/*
 * Defines a rare two-energy power card that targets its owner and is gated behind
 * EVREVELAscensionOneEpoch through RequireEpoch. Playing it runs the cast animation, starts a
 * self-freeing one-shot sound, and applies one stack of Csjyzgpower to the owner, with the owner
 * as applier and this card as source. Upgrading lowers the energy cost by one. The upgrade cap is
 * backed by a single field that is also exposed as a saved property.
 */
using System.Collections.Generic;
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models; 
using MegaCrit.Sts2.Core.Models.Timeline;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Timeline;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Saves.Runs;

namespace EVREVEL.Scripts.Cards
{
    [RegisterCard(typeof(EvrevelCardPool))]
    [RequireEpoch(typeof(EVREVELAscensionOneEpoch))]
    public class Csjyzg : ModCardTemplate
    {
        private const int BaseEnergyCost = 2;
        /// <summary>
        /// Backs MaxUpgradeLevel and the [SavedProperty] accessor, so a cap set through
        /// SetMaxUpgradeLevel persists with the card.
        /// </summary>
        private int _maxUpgradeLevel = 1;
        [SavedProperty]
        public int SavedMaxUpgradeLevel
        {
            get => _maxUpgradeLevel;
            set => _maxUpgradeLevel = value;
        }
        public override int MaxUpgradeLevel => _maxUpgradeLevel;
        public void SetMaxUpgradeLevel(int value)
        {
            _maxUpgradeLevel = value;
        }
        /// <summary>
        /// The card has no numeric values; its effect is described by the Csjyzgpower hover tip
        /// below.
        /// </summary>
        protected override IEnumerable<DynamicVar> CanonicalVars => [];
        public override IEnumerable<CardKeyword> CanonicalKeywords => [MyKeywords.Cspy];
        protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
        [
            HoverTipFactory.FromPower<Csjyzgpower>()  
        ];
        public override CardAssetProfile AssetProfile => new(
            PortraitPath: "res://EVREVEL/ui/cards/csjyzg.png",
            FramePath: "res://EVREVEL/ui/kakuang/power.png",
            OverlayScenePath: "res://EVREVEL/scenes/cards/overlays/cspy.tscn"
        );

        public Csjyzg() : base(
            BaseEnergyCost,
            CardType.Power,
            CardRarity.Rare,
            TargetType.Self
        )
        {
        }

        protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
        {
            await CreatureCmd.TriggerAnim(
                Owner.Creature,
                "Cast",
                Owner.Character.CastAnimDelay
            );

            PlayCastSound();

            // Always applies exactly 1 stack, whether or not the card is upgraded; the owner's
            // creature is both target and applier.
            await PowerCmd.Apply<Csjyzgpower>(
                choiceContext,
                Owner.Creature,
                1,
                Owner.Creature,
                this
            );

        }
        protected override void OnUpgrade()
        {
            // The guard keeps the cost from going negative: a cost of 2 drops to 1, and a card
            // already at 0 is left unchanged.
            if (EnergyCost.Canonical > 0)
                EnergyCost.UpgradeBy(-1);
        }

        /// <summary>
        /// Static, because it only loads a fixed resource and attaches the player to the current
        /// combat room.
        /// </summary>
        private static void PlayCastSound()
        {
            var stream = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mledsf.mp3");
            if (stream is null) return;

            var player = new AudioStreamPlayer
            {
                Stream = stream
            };

            // Subscribing QueueFree directly frees the node when the sound finishes.
            player.Finished += player.QueueFree;

            NCombatRoom.Instance?.AddChildSafely(player);
            player.Play();
        }
    }
}
