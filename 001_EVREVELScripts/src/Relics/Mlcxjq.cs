/*
 * Relic that counts combat victories and may add a mushroom reward after combats. Each victory
 * adds one to a saved counter shown on the icon. Out of combat, the local owner can right-click to
 * spend one count on a random localized toast message, or to see an info toast when the counter is
 * zero. TryModifyRewards rolls the run's Shuffle stream on the owner's combat-room rewards for a
 * 50% chance of adding a MushroomReward, and returns false on every path.
 */
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using STS2RitsuLib.Interactions.RightClick;
using Godot;
using MegaCrit.Sts2.Core.Context;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Entities.Relics;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Random;
using MegaCrit.Sts2.Core.Rewards;
using MegaCrit.Sts2.Core.Rooms;
using MegaCrit.Sts2.Core.Saves.Runs;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Rewards;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EVREVEL.Scripts.Relics
{
    /// <summary>
    /// 冲冲冲禽泪
    /// </summary>
    [RegisterRelic(typeof(EvrevelRelicPool))]
    public class Mlcxjq : ModRelicTemplate, IModRightClickableRelic
    {
        /// <summary>
        /// Saved with the run so the count survives save and load; starts at 0 and is shown as the
        /// relic counter.
        /// </summary>
        [SavedProperty]
        public int MushroomCounter { get; set; } = 0;

        /// <summary>
        /// Compared with NextDouble, which is in [0, 1), so rolls below 0.5 add the reward, about
        /// half of all combat reward screens.
        /// </summary>
        private const float MushroomRewardChance = 0.5f;

        public override bool ShowCounter => true;

        public override int DisplayAmount => MushroomCounter;

        public override RelicRarity Rarity => RelicRarity.Ancient;

        public override RelicAssetProfile AssetProfile => new(
            IconPath: "res://EVREVEL/ui/relics/mlcxjq.png",
            IconOutlinePath: "res://EVREVEL/ui/relics/mlcxjq.png",
            BigIconPath: "res://EVREVEL/ui/relics/mlcxjq.png"
        );

        public async Task OnRightClick(ModRightClickExecutionContext context)
        {
            // Same combat check as CanHandleRightClickLocal, repeated here at execution time so
            // nothing happens while a combat room node exists.
            if (NCombatRoom.Instance != null)
            {
                return;
            }

            // Only the owning player on this client can spend counts, and the toast is shown only
            // on this client.
            if (Owner == null || !LocalContext.IsMe(Owner))
            {
                return;
            }

            // Each click spends exactly one count; e.g. a counter of 3 allows three messages
            // before the info toast appears.
            if (MushroomCounter >= 1)
            {
                MushroomCounter--;
                InvokeDisplayAmountChanged();
                Flash();

                // The message is cosmetic and shown only on this client, so it uses a local roll.
                // Picks message keys 1 to 14; any new message key must stay within this range.
                int messageIndex = System.Random.Shared.Next(1, 15);
                var titleLoc = new LocString("gameplay_ui", "EVREVEL_RELIC_MLCXJQ_COUNTER_TITLE");
                var bodyLoc = new LocString("gameplay_ui", $"EVREVEL_RELIC_MLCXJQ_MESSAGE_{messageIndex}");
                STS2RitsuLib.Ui.Toast.RitsuToastService.Show(new STS2RitsuLib.Ui.Toast.RitsuToastRequest(
                    CustomText: bodyLoc.GetFormattedText(),
                    CustomTitle: titleLoc.GetFormattedText(),
                    Duration: 5.0
                ));
            }
            else
            {
                // Counter is zero: nothing is spent and an explanation toast is shown instead.
                var titleLoc = new LocString("gameplay_ui", "EVREVEL_RELIC_MLCXJQ_INFO_TITLE");
                var bodyLoc = new LocString("gameplay_ui", "EVREVEL_RELIC_MLCXJQ_INFO_BODY");
                STS2RitsuLib.Ui.Toast.RitsuToastService.Show(new STS2RitsuLib.Ui.Toast.RitsuToastRequest(
                    CustomText: bodyLoc.GetFormattedText(),
                    CustomTitle: titleLoc.GetFormattedText(),
                    Duration: 5.0
                ));
            }

            await Task.CompletedTask;
        }

        /// <summary>
        /// Decides whether the right-click is offered at all: only outside combat and only for the
        /// local owner.
        /// </summary>
        public bool CanHandleRightClickLocal(ModRightClickContext context)
        {
            if (NCombatRoom.Instance != null)
            {
                return false;
            }
            return Owner != null && LocalContext.IsMe(Owner);
        }

        /// <summary>
        /// No owner check here; each call adds one count and refreshes the display.
        /// </summary>
        public override async Task AfterCombatVictory(CombatRoom room)
        {
            MushroomCounter++;
            InvokeDisplayAmountChanged();
            Flash();
        }

        public override bool TryModifyRewards(Player player, List<Reward> rewards, AbstractRoom? room)
        {
        
            // Only the owner's reward list is changed, so each player's own copy of the relic
            // rolls for that player alone.
            if (!Equals(player, Owner))
            {
                return false;
            }
            // Calls with no room, and rewards from non-combat rooms, leave the list untouched.
            if (room == null)
            {
                return false;
            }
            if (room is not CombatRoom)
            {
                return false;
            }
            // Uses the shared Shuffle stream, so each roll advances the same sequence that other
            // relics use.
            var rng = player.RunState.Rng.Shuffle;
            if (rng.NextDouble() < MushroomRewardChance)
            {
                // The reward is given the same rng that made the chance roll.
                var mushroomReward = new MushroomReward(player, rng);
                rewards.Add(mushroomReward);
                Flash();
            }
            return false;
        }
    }
}
