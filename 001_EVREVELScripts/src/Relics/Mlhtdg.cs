/*
 * Relic with two effects. In combat, when an enemy's hit gets through to the owner's creature, a
 * 30% roll on the run's Shuffle stream heals back the unblocked damage, shows a dodge speech
 * bubble and shakes the creature's node sideways. At a rest site, a right-click once per visit
 * raises every player's max HP by the saved NextMaxHpIncrease, which then grows by 2 and is shown
 * as the counter. AfterRoomEntered clears the per-visit flag on each rest-site entry, and
 * CanHandleRightClickLocal checks both the room and that flag before offering the click.
 */
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using STS2RitsuLib.Interactions.RightClick;
using Godot;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.Entities.Relics;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.GodotExtensions;
using MegaCrit.Sts2.Core.Random;
using MegaCrit.Sts2.Core.Runs;
using MegaCrit.Sts2.Core.Saves.Runs;
using MegaCrit.Sts2.Core.ValueProps;
using MegaCrit.Sts2.Core.Rooms;
using EVREVEL.Scripts.Pools;
using System;
using STS2RitsuLib.Ui.Toast;
using System.Threading.Tasks;

namespace EVREVEL.Scripts.Relics
{
    /// <summary>
    /// 红火蚁姜
    /// </summary>
    [RegisterRelic(typeof(EvrevelRelicPool))]
    public class Mlhtdg : ModRelicTemplate, IModRightClickableRelic
    {
        /// <summary>
        /// Compared with NextDouble in [0, 1): rolls below 0.3 dodge, about 30% of qualifying hits.
        /// </summary>
        private const float DodgeChance = 0.3f;
        /// <summary>
        /// Pixels moved each way from the starting X.
        /// </summary>
        private const float ShakeDistance = 30f;
        /// <summary>
        /// Each of the three shake legs lasts ShakeDuration / 2 = 0.15 s, so the whole shake takes
        /// 0.45 s.
        /// </summary>
        private const float ShakeDuration = 0.3f;

        /// <summary>
        /// Saved with the run; starts at 7 and rises by 2 per use, so successive uses give 7, 9, 11
        /// and so on.
        /// </summary>
        [SavedProperty]
        public int NextMaxHpIncrease { get; set; } = 7;

        /// <summary>
        /// Not saved; set on use and cleared on each rest-site entry, which limits the click to
        /// once per rest-site visit.
        /// </summary>
        private bool _hasUsedThisRestSite = false;

        public override RelicRarity Rarity => RelicRarity.Event;

        public override RelicAssetProfile AssetProfile => new(
            IconPath: "res://EVREVEL/ui/relics/mlhtdg.png",
            IconOutlinePath: "res://EVREVEL/ui/relics/mlhtdg.png",
            BigIconPath: "res://EVREVEL/ui/relics/mlhtdg.png"
        );

        public override bool ShowCounter => true;

        public override int DisplayAmount => NextMaxHpIncrease;

        public override async Task AfterDamageReceived(
            PlayerChoiceContext choiceContext,
            Creature target,
            DamageResult result,
            ValueProp props,
            Creature dealer,
            CardModel cardSource)
        {
            if (target != Owner?.Creature)
            {
                return;
            }

            // Only hits from an enemy-side dealer can be dodged; damage with no dealer is ignored.
            if (dealer == null || dealer.Side != CombatSide.Enemy)
            {
                return;
            }

            // Fully blocked hits leave nothing to restore and use no roll.
            if (result.UnblockedDamage <= 0)
            {
                return;
            }

            var rng = Owner.RunState.Rng.Shuffle;
            if (rng.NextDouble() >= DodgeChance)
            {
                return;
            }

            // Heals exactly the unblocked damage after it was taken; e.g. 12 unblocked damage
            // heals 12.
            await CreatureCmd.Heal(target, result.UnblockedDamage);
            ThinkCmd.Play(new LocString("combat_messages", "EVREVEL_DODGE_SUCCESS"), target, -1);
            await PlayDodgeAnimation(target);
            Flash();
        }

        /// <summary>
        /// Visual only; returns at once when there is no combat room or no node for the creature.
        /// </summary>
        private async Task PlayDodgeAnimation(Creature creature)
        {
            var combatRoom = NCombatRoom.Instance;
            if (combatRoom == null)
            {
                return;
            }

            var creatureNode = combatRoom.GetCreatureNode(creature);
            if (creatureNode == null)
            {
                return;
            }

            float originalX = creatureNode.GlobalPosition.X;
            var tween = combatRoom.CreateTween();
            // Steps run in order: right by ShakeDistance, left by ShakeDistance past the start,
            // then back to the original X.
            tween.SetParallel(false);
            tween.SetEase(Tween.EaseType.Out);
            tween.SetTrans(Tween.TransitionType.Cubic);
            tween.TweenProperty(creatureNode, "global_position:x", originalX + ShakeDistance, ShakeDuration / 2);
            tween.TweenProperty(creatureNode, "global_position:x", originalX - ShakeDistance, ShakeDuration / 2);
            tween.TweenProperty(creatureNode, "global_position:x", originalX, ShakeDuration / 2);
            await tween.AwaitFinished(combatRoom);
        }

        public bool CanHandleRightClickLocal(ModRightClickContext context)
        {
            if (Owner?.RunState?.CurrentRoom is not RestSiteRoom)
            {
                return false;
            }

            if (_hasUsedThisRestSite)
            {
                return false;
            }

            return true;
        }

        public async Task OnRightClick(ModRightClickExecutionContext context)
        {
            if (Owner?.RunState == null)
            {
                return;
            }

            // Set before the player checks, so the visit's use is spent even if there are no
            // players to affect.
            _hasUsedThisRestSite = true;
            var players = Owner.RunState.Players;
            if (players == null || players.Count == 0)
            {
                return;
            }

            // Read before the increase below, so every player and the toast get the same value;
            // e.g. 7 is granted and the counter then shows 9.
            int increaseAmount = NextMaxHpIncrease;

            foreach (var player in players)
            {
                if (player?.Creature == null)
                {
                    continue;
                }
                // Applies to every player with a creature, not only the owner.
                await CreatureCmd.GainMaxHp(player.Creature, increaseAmount);
            }

            NextMaxHpIncrease += 2;
            InvokeDisplayAmountChanged();
            Flash();

            STS2RitsuLib.Ui.Toast.RitsuToastService.ShowInfo($"有好心人分享无尽之瓜为全体玩家增加了{increaseAmount}点最大生命值！");
        }

        public override async Task AfterRoomEntered(AbstractRoom room)
        {
            if (room is RestSiteRoom)
            {
                // Entering any rest site re-enables the right-click for that visit.
                _hasUsedThisRestSite = false;
            }
            await Task.CompletedTask;
        }
    }
}
