/*
 * Drives a monster's food cravings and its rage, and pays a reward when it dies. At the end of its
 * side's turn it rolls a random craving if none is active and gives itself Rage if it lacks it. At
 * its player's turn start it voices the active craving. A lethal hit records the dealing player in
 * _pendingRecipient, and AfterDeath reads it to grant one extra reward. When the last living food
 * monster dies during the player side, the monster is forced into TRIPLE_STRIKE. Holding Full
 * stops the cravings, the banter and the forced move.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.MonsterMoves.MonsterMoveStateMachine;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Rewards;
using MegaCrit.Sts2.Core.Rooms;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.Monsters;
using EVREVEL.Scripts.Relics;
using EVREVEL.Scripts.Rewards;

namespace EVREVEL.Scripts.Powers;

[RegisterPower]
public class TodaysMenu : ModPowerTemplate
{
    /// <summary>
    /// Set by BeforeDamageReceived on a lethal hit and read by AfterDeath. Null means AfterDeath
    /// picks the recipient at random.
    /// </summary>
    private Player? _pendingRecipient;
    /// <summary>
    /// Latches true the first time the owner's death is handled, so this instance adds the extra
    /// reward at most once.
    /// </summary>
    private bool _rewardAdded;

    public override PowerType Type => PowerType.None;

    public override PowerStackType StackType => PowerStackType.Single;

    public override PowerAssetProfile AssetProfile =>
        new("res://EVREVEL/ui/powers/todays_menu.png",
            "res://EVREVEL/ui/powers/todays_menu.png");

    public override async Task AfterSideTurnEnd(PlayerChoiceContext choiceContext, CombatSide side,
        IEnumerable<Creature> participants)
    {
        if (side != Owner.Side) return;
        if (Owner.HasPower<Full>()) return;

        // A new craving is rolled only when none of the three is held, so an existing craving
        // carries across turns.
        var hasWantEat = Owner.HasPower<WantHamburger>() || Owner.HasPower<WantFries>() || Owner.HasPower<WantCola>();

        if (!hasWantEat)
        {
            var combatState = Owner.CombatState;
            if (combatState == null) return;
            var rng = combatState.RunState.Rng.Shuffle;
            // A roll of 0 gives WantHamburger, 1 gives WantFries, and any other value gives
            // WantCola.
            var roll = rng.NextInt(0, 3);
            if (roll == 0)
            {
                await PowerCmd.Apply<WantHamburger>(choiceContext, Owner, 1m, Owner, null);
            }
            else if (roll == 1)
            {
                await PowerCmd.Apply<WantFries>(choiceContext, Owner, 1m, Owner, null);
            }
            else
            {
                await PowerCmd.Apply<WantCola>(choiceContext, Owner, 1m, Owner, null);
            }
        }

        if (!Owner.HasPower<Rage>())
        {
            await PowerCmd.Apply<Rage>(choiceContext, Owner, 1m, Owner, null);

            await CreatureCmd.TriggerAnim(Owner, "dj2", 0.1f);
        }
    }

    public override async Task AfterPlayerTurnStart(PlayerChoiceContext choiceContext, Player player)
    {
        if (player != Owner.Player) return;
        if (Owner.HasPower<Full>()) return;
        // Cravings are checked in the order cola, hamburger, fries, so only one line is spoken
        // even when several are held.
        if (Owner.HasPower<WantCola>())
        {
            TalkCmd.Play(new LocString("monsters", "EVREVEL_MONSTER_MLJLBOSS.banter.WANT_COLA"), Owner, VfxColor.Purple,
                VfxDuration.Long);
        }
        else if (Owner.HasPower<WantHamburger>())
        {
            TalkCmd.Play(new LocString("monsters", "EVREVEL_MONSTER_MLJLBOSS.banter.WANT_HAMBURGER"), Owner,
                VfxColor.Purple, VfxDuration.Long);
        }
        else if (Owner.HasPower<WantFries>())
        {
            TalkCmd.Play(new LocString("monsters", "EVREVEL_MONSTER_MLJLBOSS.banter.WANT_FRIES"), Owner, VfxColor.Purple,
                VfxDuration.Long);
        }
    }

    public override async Task BeforeDamageReceived(PlayerChoiceContext choiceContext, Creature target, decimal amount,
        ValueProp props, Creature? dealer, CardModel? cardSource)
    {
        if (target != Owner) return;

        // A hit counts as lethal only when its amount reaches current HP. At 12 HP, an amount of
        // 12 records a recipient, while 11 returns early and leaves any earlier value in place.
        if (amount < target.CurrentHp) return;

        if (dealer is { IsPlayer: true })
        {
            var player = dealer.Player;
            // A dealer with no Player, or a player who already owns the Mljlkcd relic, leaves the
            // recipient null, so AfterDeath falls back to a random choice.
            _pendingRecipient = player == null || player.Relics.Any(r => r is Mljlkcd) ? null : player;
        }
        else
        {
            _pendingRecipient = null;
        }
    }

    public override async Task AfterDeath(PlayerChoiceContext choiceContext, Creature creature, bool wasRemovalPrevented,
        float deathAnimLength)
    {
        if (wasRemovalPrevented) return;

        if (creature.Monster is Cola or Fries or Hamburger or SpicyWings)
        {
            var combatState = Owner.CombatState;
            if (combatState == null) return;

            // The forced move fires only when a food dies during the player side and no other food
            // monster is still alive.
            if (combatState.CurrentSide != CombatSide.Player) return;

            if (Owner.HasPower<Full>()) return;

            var aliveFoods = combatState.Creatures
                .Where(c => c.IsAlive && (c.Monster is Cola or Fries or Hamburger or SpicyWings)).ToList();
            if (aliveFoods.Count > 0) return;

            var monster = Owner.Monster;
            MoveState? tripleStrikeState = null;
            var stateMachine = monster?.MoveStateMachine;
            if (stateMachine != null)
            {
                foreach (var kvp in stateMachine.States)
                {
                    if (kvp.Key == "TRIPLE_STRIKE" && kvp.Value is MoveState ms)
                    {
                        tripleStrikeState = ms;
                        break;
                    }
                }
            }

            if (tripleStrikeState != null)
            {
                // Switches the owner to TRIPLE_STRIKE immediately. If the state machine has no
                // such state, nothing changes and no banter plays.
                monster!.SetMoveImmediate(tripleStrikeState, true);

                TalkCmd.Play(new LocString("monsters", "EVREVEL_MONSTER_MLJLBOSS.banter.TRIPLE_STRIKE_TRIGGER"), Owner,
                    VfxColor.Orange, VfxDuration.Long);
            }

            // Food deaths never reach the reward logic below.
            return;
        }

        if (_rewardAdded || creature != Owner) return;

        // Set before the recipient is resolved, so a death with no eligible player still uses up
        // the single attempt.
        _rewardAdded = true;

        var recipient = _pendingRecipient;
        if (recipient == null)
        {
            var state = Owner.CombatState;
            if (state != null)
            {
                // Fallback: picks one player without the Mljlkcd relic, using the run's shuffle
                // RNG.
                var eligible = state.Players
                    .Where(p => !p.Relics.Any(r => r is Mljlkcd))
                    .ToList();
                if (eligible.Count > 0)
                    recipient = eligible[state.RunState.Rng.Shuffle.NextInt(eligible.Count)];
            }
        }

        if (recipient == null) return;

        var cs = Owner.CombatState;
        // The reward is added only when the run's current room is a CombatRoom.
        if (cs is { RunState.CurrentRoom: CombatRoom combatRoom })
        {
            combatRoom.AddExtraReward(recipient, new MljlkcdReward(recipient));
        }
    }
}
