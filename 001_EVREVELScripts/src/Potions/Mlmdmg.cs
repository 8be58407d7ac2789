/*
 * Event combat-only potion that makes every living, non-pet enemy perform a forced "MLMDMG_ATTACK"
 * move at once. That move plays a sound, tries an attack animation and adds two Dazed cards to its
 * targets' discard piles. To let each monster resume what it was doing, the code reads the state
 * machine's private current state by reflection and maps it back to its ID. It then sets that ID
 * as the forced move's follow-up.
 */
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Potions;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Cards;
using MegaCrit.Sts2.Core.MonsterMoves.Intents;
using MegaCrit.Sts2.Core.MonsterMoves.MonsterMoveStateMachine;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using STS2RitsuLib.Interop.AutoRegistration;
using EVREVEL.Scripts.Intents;
using EVREVEL.Scripts.Pools;
using System.Reflection;
using EVREVEL.Scripts.Relics;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Potions;

[RegisterPotion(typeof(EvrevelPotionPool))]
public class Mlmdmg : ModPotionTemplate
{
    private const int CardsToAdd = 2;

    public override PotionRarity Rarity => PotionRarity.Event;
    public override PotionUsage Usage => PotionUsage.CombatOnly;
    public override TargetType TargetType => TargetType.AllEnemies;

    public override PotionAssetProfile AssetProfile =>
        new("res://EVREVEL/ui/potions/mlmdmg.png",
            "res://EVREVEL/ui/potions/mlmdmg.png");

    protected override IEnumerable<DynamicVar> CanonicalVars => [];

    /// <summary>
    /// Loads the attack sound and plays it through a temporary AudioStreamPlayer; a missing sound
    /// file skips playback silently.
    /// </summary>
    private void PlayAttackSound()
    {
        AudioStreamMP3? audioStream = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mlmdmg_attack.mp3");
        if (audioStream == null) return;

        var audioPlayer = new AudioStreamPlayer();
        audioPlayer.Stream = audioStream;
        // The player frees itself when playback ends, so repeated uses do not pile up player
        // nodes.
        audioPlayer.Finished += () => audioPlayer.QueueFree();

        NCombatRoom? combatRoom = NCombatRoom.Instance;
        // The player is parented under the combat room only when a combat room instance exists.
        combatRoom?.AddChildSafely(audioPlayer);
        audioPlayer.Play(0f);
    }

    /// <summary>
    /// Tries each common animation name in turn and stops at the first trigger call that does not
    /// throw; if every name fails, no animation plays and no error surfaces.
    /// </summary>
    private async Task TryPlayAttackAnim(Creature creature)
    {
        string[] possibleAnimNames = { "Attack", "attack", "Cast", "cast" };

        foreach (string animName in possibleAnimNames)
        {
            try
            {
                await CreatureCmd.TriggerAnim(creature, animName, 0.2f);
                break;
            }
            catch
            {
            }
        }
    }

    protected override async Task OnUse(PlayerChoiceContext choiceContext, Creature? target)
    {
        // Without a combat state no enemy is affected.
        ICombatState? combatState = Owner.Creature.CombatState;
        if (combatState == null) return;

        // Each enemy that passes this filter gets its own forced move state in the loop below.
        IEnumerable<Creature> enemies = combatState.Creatures.Where(c =>
            c.Side == CombatSide.Enemy &&
            c.IsAlive &&
            !c.IsPet);

        foreach (Creature enemy in enemies)
        {
            MonsterModel? monster = enemy.Monster;
            if (monster == null) continue;

            MonsterMoveStateMachine? originalStateMachine = monster.MoveStateMachine;
            if (originalStateMachine == null) continue;

            // Get the current move state and its corresponding ID
            string? currentStateId = null;
            // The current state is private, so it is read by name through reflection; if the field
            // lookup fails, currentState stays null and the fallback below is used.
            FieldInfo? currentStateField =
                typeof(MonsterMoveStateMachine).GetField("_currentState",
                    BindingFlags.NonPublic | BindingFlags.Instance);
            var currentState = currentStateField?.GetValue(originalStateMachine) as MoveState;

            if (currentState != null)
            {
                // Finds the ID by matching the stored state objects against the current one.
                foreach (KeyValuePair<string, MonsterState> kvp in originalStateMachine.States)
                {
                    if (kvp.Value == currentState)
                    {
                        currentStateId = kvp.Key;
                        break;
                    }
                }
            }

            // Fallback processing: if the current state cannot be obtained, use the first state of the state machine
            if (string.IsNullOrEmpty(currentStateId))
            {
                // On an empty States dictionary, FirstOrDefault returns a default pair whose Key
                // is null, so the follow-up ID can be null.
                currentStateId = originalStateMachine.States.FirstOrDefault().Key;
            }

            // The intent is given the same CardsToAdd count as the card command, so the shown
            // intent matches the two Dazed cards added.
            var mlmdmgIntent = new MlmdmgIntent(CardsToAdd);
            var forcedMoveState = new MoveState(
                "MLMDMG_ATTACK",
                async targets =>
                {
                    PlayAttackSound();
                    // Each forced move captures its own loop enemy, so the animation plays on the
                    // monster performing the move.
                    await TryPlayAttackAnim(enemy);
                    await CardPileCmd.AddToCombatAndPreview<Dazed>(
                        targets,
                        PileType.Discard,
                        CardsToAdd
                    );
                },
                mlmdmgIntent)
            {
                // After the forced move runs once, the machine moves to the interrupted state's
                // ID, which resumes the monster's earlier pattern.
                FollowUpStateId = currentStateId,
                MustPerformOnceBeforeTransitioning = true
            };

            // Every remaining enemy is handled the same way in turn.
            monster.SetMoveImmediate(forcedMoveState);
        }
    }
}
