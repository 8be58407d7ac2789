/*
 * A relic that, at the start of its owner's turn, can swap each living non-pet enemy's upcoming
 * attack move for one of two special moves, and then return that enemy to the move it had planned.
 * For each such enemy, a roll on the run's shuffle RNG decides whether to swap: the chance is 0.3,
 * or 0.7 if the enemy has Mlmd. A second roll picks type 0 or type 1. The new move plays a centred
 * effect, a sound and an attack animation. Then, for each targeted EvrevelCharacter player, it
 * spends Mlxjtz stacks, applies Mlyq, shuffles a card into the draw pile, and may auto-play an
 * Mlcsyq1 card once Mlyq reaches a threshold.
 */
using Godot;
using MegaCrit.Sts2.Core.Assets;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.Entities.Relics;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Logging;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Models.Characters;
using MegaCrit.Sts2.Core.Models.Orbs;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.MonsterMoves.MonsterMoveStateMachine;
using MegaCrit.Sts2.Core.Random;
using MegaCrit.Sts2.src.Core.Models.Cards;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using STS2RitsuLib.Scaffolding.Localization.I18N;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Cards;
using EVREVEL.Scripts.Intents;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace EVREVEL.Scripts.Relics;

[RegisterRelic(typeof(EvrevelRelicPool))]
public class Mlzzzbj : ModRelicTemplate
{
    /// <summary>
    /// The roll succeeds when NextDouble falls below this value, so about 30% of eligible enemies
    /// are swapped each turn.
    /// </summary>
    private const float DefaultTriggerChance = 0.3f;
    private const float MlmdTriggerChance = 0.7f;
    /// <summary>
    /// Used by the type 0 move; PlayRandomSound picks one path uniformly each time.
    /// </summary>
    private static readonly string[] Type0Sounds =
    [
        "res://EVREVEL/sounds/sqgjxx1.wav",
        "res://EVREVEL/sounds/sqgjxx2.wav"
    ];
    private static readonly string[] Type1Sounds =
    [
        "res://EVREVEL/sounds/sqgj1.wav",
        "res://EVREVEL/sounds/sqgj2.wav"
    ];
    private const string MlgjxxEffectPath = "res://EVREVEL/scenes/mlgjxx.tscn";
    /// <summary>
    /// Stays null until LoadMlgjxxEffectScene finds the resource; PlayEffect returns early on null,
    /// so a missing scene only skips the visual.
    /// </summary>
    private PackedScene? _mlgjxxEffectScene;
    private const string MlgjxbEffectPath = "res://EVREVEL/scenes/mlgjxb.tscn";
    private PackedScene? _mlgjxbEffectScene;

    public override RelicRarity Rarity => RelicRarity.Event;
    public override bool ShowCounter => false;

    public override RelicAssetProfile AssetProfile => new("res://EVREVEL/ui/relics/mlzzzbj.png",
        "res://EVREVEL/ui/relics/mlzzzbj.png",
        "res://EVREVEL/ui/relics/mlzzzbj.png");

    /// <summary>
    /// Loads the scene at most once and reuses the cached value on later turns; if the path does
    /// not exist the field stays null.
    /// </summary>
    private void LoadMlgjxxEffectScene()
    {
        if (_mlgjxxEffectScene == null && ResourceLoader.Exists(MlgjxxEffectPath))
        {
            _mlgjxxEffectScene = GD.Load<PackedScene>(MlgjxxEffectPath);
        }
    }
    private void LoadMlgjxbEffectScene()
{
    if (_mlgjxbEffectScene == null && ResourceLoader.Exists(MlgjxbEffectPath))
    {
        _mlgjxbEffectScene = GD.Load<PackedScene>(MlgjxbEffectPath);
    }
}

    /// <summary>
    /// Creates the scene as a Node2D, centres it on the visible viewport, shakes the screen, adds
    /// it to the global UI and frees it two seconds later through a tween.
    /// </summary>
    private void PlayEffect(PackedScene effectScene)
{
    if (effectScene == null) return;
    Node2D? effect = effectScene.Instantiate<Node2D?>();
    if (effect == null) return;
    
    // 自动获取NRun.Instance.GetViewport()
    Viewport? viewport = NRun.Instance?.GetViewport();
    // With no viewport, the effect keeps whatever position the scene itself defines.
    if (viewport != null)
    {
        // 以Viewport的中心为锚点
        var visibleSize = viewport.GetVisibleRect().Size;
        // For example, a visible rect of 1920x1080 gives a centre of (960, 540).
        Vector2 centerScreenPos = visibleSize / 2;
        effect.GlobalPosition = centerScreenPos;
    }
    // 加个镜头震动...
    NGame.Instance.ScreenShake(MegaCrit.Sts2.Core.Nodes.GameActions.ShakeStrength.Medium, MegaCrit.Sts2.Core.Nodes.GameActions.ShakeDuration.Medium);
    NRun.Instance?.GlobalUi?.AddChildSafely(effect);
    // The tween waits 2.0 seconds and then queues the node for freeing, so each trigger's effect
    // is short-lived.
    Tween? tween = effect.CreateTween();
    tween.TweenInterval(2.0f);
    tween.TweenCallback(Callable.From(() =>
    {
        if (effect.IsInsideTree()) effect.QueueFree();
    }));
}
    /// <summary>
    /// The sound is drawn from a fresh System.Random, not from the run's Rng, so this choice does
    /// not advance the seeded game randomness.
    /// </summary>
    private void PlayRandomSound(string[] sounds)
    {
        if (sounds.Length == 0) return;
        var rng = new Random();
        string selectedSound = sounds[rng.Next(sounds.Length)];
        var sound = GD.Load<AudioStreamWav>(selectedSound);
        if (sound != null)
        {
            var audioPlayer = new AudioStreamPlayer();
            audioPlayer.Stream = sound;
            // The audio player frees itself once playback ends, so repeated triggers do not pile up
            // nodes.
            audioPlayer.Finished += () => audioPlayer.QueueFree();
            NCombatRoom.Instance?.AddChildSafely(audioPlayer);
            audioPlayer.Play();
        }
    }

    /// <summary>
    /// Tries the names in order, and the first one that does not throw wins. Exceptions are
    /// swallowed, so a creature with none of these animations still goes on to the rest of the
    /// move.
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
            catch { continue; }
        }
    }

    /// <summary>
    /// Returns true if any intent of the monster's next move is an AttackIntent, so a move that
    /// mixes an attack with a buff also counts.
    /// </summary>
    private bool IsCurrentIntentAttack(MonsterModel monster)
    {
        MoveState? currentState = monster.NextMove;
        if (currentState == null) return false;
        foreach (MegaCrit.Sts2.Core.MonsterMoves.Intents.AbstractIntent intent in currentState.Intents)
        {
            if (intent is MegaCrit.Sts2.Core.MonsterMoves.Intents.AttackIntent) return true;
        }
        return false;
    }

    private bool HasMlmdPower(Creature creature)
    {
        return creature.HasPower<Mlmd>();
    }

    /// <summary>
    /// Reads the private _currentState field through reflection, then looks up its key in States by
    /// reference. It returns null if the field is absent, is not a MoveState, or is not in the
    /// dictionary. The caller uses the key as the follow-up so the enemy returns to its interrupted
    /// move.
    /// </summary>
    private string? GetCurrentStateId(MonsterMoveStateMachine stateMachine)
    {
        FieldInfo? currentStateField = typeof(MonsterMoveStateMachine).GetField("_currentState", BindingFlags.Instance | BindingFlags.NonPublic);
        if (currentStateField?.GetValue(stateMachine) is MoveState currentState)
        {
            foreach (KeyValuePair<string, MonsterState> kvp in stateMachine.States)
            {
                // Casting to object forces a reference comparison rather than any overloaded
                // equality.
                if ((object)kvp.Value == currentState) return kvp.Key;
            }
        }
        return null;
    }
    /// <summary>
    /// Spends up to triggerCount Mlxjtz stacks, counted once from the current amount. For example,
    /// 3 stacks with triggerCount 5 give 3 iterations. Each iteration grants max HP and Vigor and
    /// then removes one stack.
    /// </summary>
    private async Task TriggerMlxjtz(Creature target, int triggerCount)
    {
        if (target == null) return;
        Mlxjtz? mlxjtzPower = target.GetPower<Mlxjtz>();
        if (mlxjtzPower == null) return;
        int currentStacks = mlxjtzPower.Amount;
        if (currentStacks <= 0) return;

        int actualTriggerCount = Math.Min(triggerCount, currentStacks);
        for (int i = 0; i < actualTriggerCount; i++)
        {
            // This is checked on every iteration, so the doubling follows Mlmllbnl even if it
            // changes partway through.
            bool hasMlmllbnl = target.HasPower<Mlmllbnl>();
            int multiplier = hasMlmllbnl ? 2 : 1;

            // 提升最大生命
            int maxHpIncrease = (int)(target.MaxHp * 0.03m * multiplier);
            if (maxHpIncrease > 0)
            {
                await CreatureCmd.GainMaxHp(target, maxHpIncrease);
            }

            // 给予激昂
            int vigorAmount = 8 * multiplier;
            if (vigorAmount > 0)
            {
                await PowerCmd.Apply<MegaCrit.Sts2.Core.Models.Powers.VigorPower>(new ThrowingPlayerChoiceContext(), target, vigorAmount, target, null);
            }

            // Applying -1 removes a single stack.
            await PowerCmd.Apply<Mlxjtz>(new ThrowingPlayerChoiceContext(), target, -1, target, null);
        }
    }

    /// <summary>
    /// Runs only for the relic's owner and only while the owner's creature is in a combat.
    /// </summary>
    public override async Task AfterPlayerTurnStart(PlayerChoiceContext choiceContext, Player player)
    {
        if (player == Owner && player.Creature.CombatState is { } combatState)
        {
            IEnumerable<Creature> enemies = combatState.Creatures.Where(c =>
                c.Side == CombatSide.Enemy && c.IsAlive && !c.IsPet);

            foreach (Creature enemy in enemies)
            {
                MonsterModel? monster = enemy.Monster;
                if (monster == null) continue;

                // 只处理当前意图为普通攻击的敌人
                if (!IsCurrentIntentAttack(monster)) continue;

                // 获取触发概率
                bool hasMlmd = HasMlmdPower(enemy);
                // MlmdTriggerChance is 0.7, so even a marked enemy can still keep its normal
                // attack.
                float triggerChance = hasMlmd ? MlmdTriggerChance : DefaultTriggerChance;

                // 使用游戏随机数生成器判断是否触发
                Rng rng = player.RunState.Rng.Shuffle;
                // For example, with the 0.3 chance a roll of 0.5 skips this enemy and a roll of
                // 0.2 goes on to the swap.
                if (rng.NextDouble() >= triggerChance) continue;

                // 获取当前状态机
                MonsterMoveStateMachine? stateMachine = monster.MoveStateMachine;
                if (stateMachine == null) continue;

                // Without a key the new move would have no state to return to, so the enemy keeps
                // its own attack.
                string? currentStateId = GetCurrentStateId(stateMachine);
                if (string.IsNullOrEmpty(currentStateId)) continue;

                // 随机选择类型0或类型1
                int attackType = rng.NextInt(0, 2);
                if (attackType == 0)
                {
                    // The scene is loaded before the move is built, because the closure reads the
                    // cached field only when the enemy actually performs the move.
                    LoadMlgjxxEffectScene();

                    var attackIntent = new MlgjxxIntent(0, 5);
                    var curseIntent = new MlzzIntent(false); 

                    var attackState = new MoveState(
                        "MLZZZBJ_ATTACK_TYPE0",
                        async targets =>
                        {
                            PlayEffect(_mlgjxxEffectScene!);
                            PlayRandomSound(Type0Sounds);
                            // The closure captures this loop's enemy, so the animation plays on
                            // the monster that was swapped.
                            await TryPlayAttackAnim(enemy);

                            foreach (Creature target in targets)
                            {
                                Player? targetPlayer = target.Player;
                                // Targets that are not players of EvrevelCharacter get none of
                                // this move's effects.
                                if (targetPlayer == null || !(targetPlayer.Character is EvrevelCharacter)) continue;

                                // Type 0 spends up to five Mlxjtz stacks, adds 5 Mlyq and shuffles
                                // one Mljy into the draw pile.
                                await TriggerMlxjtz(target, 5);
                                await PowerCmd.Apply<Mlyq>(choiceContext, target, 5, enemy);
                                await CardPileCmd.AddToCombatAndPreview<Mljy>(new[] { target }, PileType.Draw, 1,
                                    targetPlayer, CardPilePosition.Random);

                                Mlcqmy? mlcqmyRelic = targetPlayer.GetRelic<Mlcqmy>();
                                bool hasMlcqmy = mlcqmyRelic != null;
                                // The threshold is 12, or 24 with Mlcqmy. For example, 10 Mlyq
                                // plus these 5 gives 15, which triggers without Mlcqmy but not
                                // with it. Any Mlgcjz blocks the trigger.
                                int requiredMlyq = hasMlcqmy ? 24 : 12;
                                int mlyqAmount = target.GetPowerAmount<Mlyq>();
                                int mlgcjzAmount = target.GetPowerAmount<Mlgcjz>();
                                if (mlyqAmount >= requiredMlyq && mlgcjzAmount < 1)
                                {
                                    await CardPileCmd.AddToCombatAndPreview<Mlcsyq1>(new[] { target }, PileType.Draw, 1,
                                        targetPlayer, CardPilePosition.Random);
                                    // The first Mlcsyq1 found in the draw pile is auto-played,
                                    // which can be a copy that was already there rather than the
                                    // one just added.
                                    var drawPile = PileType.Draw.GetPile(targetPlayer).Cards;
                                    Mlcsyq1? newCard = null;
                                    foreach (var card in drawPile)
                                    {
                                        if (card is Mlcsyq1 c) { newCard = c; break; }
                                    }
                                    if (newCard != null)
                                    {
                                        await CardCmd.AutoPlay(choiceContext, newCard, null, AutoPlayType.Default);
                                    }
                                }
                            }
                        },
                        attackIntent, curseIntent
                    )
                    {
                        // FollowUpStateId returns the enemy to its interrupted move, and the flag
                        // makes the swapped move run once before that transition.
                        FollowUpStateId = currentStateId,
                        MustPerformOnceBeforeTransitioning = true
                    };
                    monster.SetMoveImmediate(attackState, true);
                }
                else
                {
                    LoadMlgjxbEffectScene();

                    // Type 1 is the lighter variant: it spends up to two Mlxjtz stacks, adds 2
                    // Mlyq and shuffles in Mlcs05ys instead of Mljy.
                    var attackIntent = new MlgjxbIntent(0, 2);
                    var curseIntent = new MlzzIntent(false); 

                    var attackState = new MoveState(
                        "MLZZZBJ_ATTACK_TYPE1",
                        async targets =>
                        {
                            PlayEffect(_mlgjxbEffectScene!);
                            PlayRandomSound(Type1Sounds);
                            await TryPlayAttackAnim(enemy);

                            foreach (Creature target in targets)
                            {
                                Player? targetPlayer = target.Player;
                                if (targetPlayer == null || !(targetPlayer.Character is EvrevelCharacter)) continue;

                                await TriggerMlxjtz(target, 2);
                                await PowerCmd.Apply<Mlyq>(choiceContext, target, 2, enemy);
                                await CardPileCmd.AddToCombatAndPreview<Mlcs05ys>(new[] { target }, PileType.Draw, 1,
                                    targetPlayer, CardPilePosition.Random);

                                Mlcqmy? mlcqmyRelic = targetPlayer.GetRelic<Mlcqmy>();
                                bool hasMlcqmy = mlcqmyRelic != null;
                                // This uses the same Mlyq threshold and Mlgcjz check as type 0, so
                                // a type 1 hit can also push the player over it.
                                int requiredMlyq = hasMlcqmy ? 24 : 12;
                                int mlyqAmount = target.GetPowerAmount<Mlyq>();
                                int mlgcjzAmount = target.GetPowerAmount<Mlgcjz>();
                                if (mlyqAmount >= requiredMlyq && mlgcjzAmount < 1)
                                {
                                    await CardPileCmd.AddToCombatAndPreview<Mlcsyq1>(new[] { target }, PileType.Draw, 1,
                                        targetPlayer, CardPilePosition.Random);
                                    var drawPile = PileType.Draw.GetPile(targetPlayer).Cards;
                                    Mlcsyq1? newCard = null;
                                    foreach (var card in drawPile)
                                    {
                                        if (card is Mlcsyq1 c) { newCard = c; break; }
                                    }
                                    if (newCard != null)
                                    {
                                        await CardCmd.AutoPlay(choiceContext, newCard, null, AutoPlayType.Default);
                                    }
                                }
                            }
                        },
                        attackIntent, curseIntent
                    )
                    {
                        // As in type 0, the enemy resumes the move it had planned after performing
                        // this one once.
                        FollowUpStateId = currentStateId,
                        MustPerformOnceBeforeTransitioning = true
                    };
                    monster.SetMoveImmediate(attackState, true);
                }
            }
        }
    }
}
