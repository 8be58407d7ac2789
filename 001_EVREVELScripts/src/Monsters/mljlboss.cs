/*
 * Defines a boss with 650 or 500 HP, depending on whether the SwarmingElites ascension level
 * applies, that starts combat with JelHunger and TodaysMenu. Its opening turn summons four food
 * minions, and then it loops through a light attack, a heavy attack and a four-minion summon. The
 * triple strike, final attack and escape states are registered, but no follow-up in that loop
 * points to them. SummonFood draws random food types from the run's Shuffle generator and places
 * each new minion at a random offset up and to the left of the boss. It keeps offsets at least 250
 * px apart through a static list of occupied offsets for each combat. The attack moves share one
 * pattern: banter, sound, a wind-up animation, a one-second wait, an animation picked from the
 * Full and Rage powers, then damage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Godot;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Entities.Ascension;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Hooks;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.MonsterMoves;
using MegaCrit.Sts2.Core.MonsterMoves.Intents;
using MegaCrit.Sts2.Core.MonsterMoves.MonsterMoveStateMachine;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using Range = System.Range;
using EVREVEL.Scripts.Monsters;
using EVREVEL.Scripts.Powers;
using STS2RitsuLib.Content;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using STS2RitsuLib.Scaffolding.Godot;
using MegaCrit.Sts2.Core.Assets;
using MegaCrit.Sts2.Core.Animation;

namespace EVREVEL.Scripts.Monsters;

[RegisterMonster]
public class Mljlboss : ModMonsterTemplate
{
    // 静态字典：追踪每场战斗中已被占用的怪物位置
    private static Dictionary<ICombatState, List<Vector2>> _occupiedPositions = new();
    /// <summary>
    /// Min and max match, so the HP is fixed for a given ascension state rather than rolled.
    /// </summary>
    public override int MinInitialHp => AscensionHelper.GetValueIfAscension(AscensionLevel.SwarmingElites, 650, 500);
    public override int MaxInitialHp => AscensionHelper.GetValueIfAscension(AscensionLevel.SwarmingElites, 650, 500);

    /// <summary>
    /// Per-turn totals: light 3×2=6, heavy 17, triple strike 5×3=15, final 5×3=15.
    /// </summary>
    private int LightAttackDamage => 3;
    private int HeavyAttackDamage => 17;
    private int FinalAttackDamage => 5;
    private int FinalAttackRepeats => 3;
    private int TripleStrikeDamage => 5;
    private int TripleStrikeRepeats => 3;

    public override MonsterAssetProfile AssetProfile => new(
        VisualsScenePath: "res://EVREVEL/scenes/monsters/mljlboss.tscn");

    protected override NCreatureVisuals? TryCreateCreatureVisuals()
    {
        return RitsuGodotNodeFactories.CreateFromScenePath<NCreatureVisuals>(AssetProfile.VisualsScenePath);
    }

    /// <summary>
    /// Called without awaiting, so the attack sequence carries on while the clip plays; the MP3 is
    /// loaded on each call, and nothing plays if the load returns null.
    /// </summary>
    private void PlayAttackSound()
    {
        var audioStream = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/jlph.mp3");
        if (audioStream != null)
        {
            var audioPlayer = new AudioStreamPlayer();
            audioPlayer.Stream = audioStream;
            // The audio player frees itself when playback ends so repeated attacks do not pile up nodes;
            // if no combat room exists it is never added to the tree.
            audioPlayer.Finished += () => audioPlayer.QueueFree();
            NCombatRoom.Instance?.AddChildSafely(audioPlayer);
            audioPlayer.Play();
        }
    }

    public override async Task AfterAddedToRoom()
    {
        // JelHunger is applied with a zero amount and awaited before TodaysMenu (amount 1), so it
        // is in place first.
        await PowerCmd.Apply<JelHunger>(new ThrowingPlayerChoiceContext(), Creature, 0m, Creature, null, false);
        await PowerCmd.Apply<TodaysMenu>(new ThrowingPlayerChoiceContext(), Creature, 1, Creature, null, false);
    }

    protected override MonsterMoveStateMachine GenerateMoveStateMachine()
    {
        var summon4Move = new MoveState("SUMMON_4", Summon4Move, new SummonIntent());
        var lightAttackMove = new MoveState("LIGHT_ATTACK", LightAttackMove,
            new MultiAttackIntent(LightAttackDamage, 2));
        var heavyAttackMove = new MoveState("HEAVY_ATTACK", HeavyAttackMove,
            new SingleAttackIntent(HeavyAttackDamage));
        var summonMove = new MoveState("SUMMON", SummonMove, new SummonIntent());
        var tripleStrikeMove = new MoveState("TRIPLE_STRIKE", TripleStrikeMove,
            new MultiAttackIntent(TripleStrikeDamage, TripleStrikeRepeats), new SummonIntent());
        var finalAttackMove = new MoveState("FINAL_ATTACK", FinalAttackMove,
            new MultiAttackIntent(FinalAttackDamage, FinalAttackRepeats));
        var escapeMove = new MoveState("ESCAPE_MOVE", EscapeMove,
            new EscapeIntent());

        // The only loop is light → heavy → summon → light; SUMMON_4 runs once as the opening move
        // and then hands off to the light attack.
        summon4Move.FollowUpState = lightAttackMove;
        lightAttackMove.FollowUpState = heavyAttackMove;
        heavyAttackMove.FollowUpState = summonMove;
        summonMove.FollowUpState = lightAttackMove;
        tripleStrikeMove.FollowUpState = lightAttackMove;
        // The final attack and escape each follow themselves, so once either is entered it repeats
        // every turn.
        finalAttackMove.FollowUpState = finalAttackMove;
        escapeMove.FollowUpState = escapeMove;

        // summon4Move is passed as the initial state, so the first turn is always the four-minion
        // summon.
        return new MonsterMoveStateMachine(new[]
        {
            summon4Move, lightAttackMove, heavyAttackMove, summonMove,
            tripleStrikeMove, finalAttackMove, escapeMove
        }, summon4Move);
    }

    private async Task Summon4Move(System.Collections.Generic.IReadOnlyList<Creature> targets)
    {
        TalkCmd.Play(L10NMonsterLookup("EVREVEL_MONSTER_MLJLBOSS.moves.SUMMON_4.banter"), Creature, VfxColor.Purple);
        // SUMMON_4 and SUMMON both call for four minions; only their banter keys differ.
        await SummonFood(4);
    }

    private async Task SummonMove(System.Collections.Generic.IReadOnlyList<Creature> targets)
    {
        TalkCmd.Play(L10NMonsterLookup("EVREVEL_MONSTER_MLJLBOSS.moves.SUMMON.banter"), Creature, VfxColor.Purple);
        await SummonFood(4);
    }

    private async Task TripleStrikeMove(System.Collections.Generic.IReadOnlyList<Creature> targets)
    {
        TalkCmd.Play(L10NMonsterLookup("EVREVEL_MONSTER_MLJLBOSS.moves.TRIPLE_STRIKE.banter"), Creature, VfxColor.Red);
        PlayAttackSound();
        await CreatureCmd.TriggerAnim(Creature, "attack1", 0.1f);
        await Cmd.Wait(1f);
        var hasRage = Creature.HasPower<Rage>();
        var hasFull = Creature.HasPower<Full>();
        // Full takes priority over Rage: dj3 with Full, dj2 with Rage only, dj1 with neither.
        var animName = hasFull ? "dj3" : (hasRage ? "dj2" : "dj1");
        await CreatureCmd.TriggerAnim(Creature, animName, 0.1f);
        await DamageCmd.Attack(TripleStrikeDamage)
            .FromMonster(this)
            .WithHitCount(TripleStrikeRepeats)
            .WithAttackerFx(null, AttackSfx)
            .WithHitFx("vfx/vfx_attack_slash")
            .Execute();
        // The two minions are summoned after all three hits resolve, which matches the move's
        // combined attack and summon intent.
        await SummonFood(2);
    }

    // 食物召唤核心逻辑
    private async Task SummonFood(int count)
    {
        var combatState = Creature.CombatState;
        if (combatState == null) return;

        // Both the type picks and the offsets draw from the run's shared Shuffle stream, so every
        // summon advances it.
        var rng = combatState.RunState.Rng.Shuffle;

        var foodTypes = new List<Type>
        {
            typeof(Cola),
            typeof(Fries),
            typeof(Hamburger),
            typeof(SpicyWings)
        };

        // Offsets are relative to the boss node, so without that node nothing is summoned at all.
        var bossNode = NCombatRoom.Instance?.GetCreatureNode(Creature);
        if (bossNode == null) return;

        // 初始化或获取当前战斗的占用位置列表
        if (!_occupiedPositions.ContainsKey(combatState))
        {
            _occupiedPositions[combatState] = new List<Vector2>();
        }
        var occupied = _occupiedPositions[combatState];

        // 清理已经死亡的怪物的位置记录
        var aliveFoods = combatState.Creatures
            .Where(c => c.IsAlive && (c.Monster is Cola || c.Monster is Fries || c.Monster is Hamburger || c.Monster is SpicyWings))
            .ToList();
        // Nodes that are missing fall back to Vector2.Zero and are then filtered out; a living
        // node that sits exactly at the origin is dropped in the same way.
        var alivePositions = aliveFoods
            .Select(c => NCombatRoom.Instance?.GetCreatureNode(c)?.Position ?? Vector2.Zero)
            .Where(p => p != Vector2.Zero)
            .ToList();
        // An offset is kept only if a living food node lies within 10 px of boss position +
        // offset. Example: with the boss at (800,400), the offset (-300,-250) survives only if a
        // food node is within 10 px of (500,150).
        occupied = occupied.Where(pos => alivePositions.Any(alive => alive.DistanceTo(bossNode.Position + pos) < 10f)).ToList();
        _occupiedPositions[combatState] = occupied;

        for (int i = 0; i < count; i++)
        {
            // Each pick is uniform over the four types, and repeats are allowed, so four summons
            // can all be the same food.
            var selectedType = foodTypes[rng.NextInt(foodTypes.Count)];
            
            MonsterModel? monsterModel = null;
            // Maps the chosen type to its registered model; an unmatched type would leave the
            // model null and skip that summon after the random draw has already been spent.
            if (selectedType == typeof(Cola)) monsterModel = ModelDb.Monster<Cola>();
            else if (selectedType == typeof(Fries)) monsterModel = ModelDb.Monster<Fries>();
            else if (selectedType == typeof(Hamburger)) monsterModel = ModelDb.Monster<Hamburger>();
            else if (selectedType == typeof(SpicyWings)) monsterModel = ModelDb.Monster<SpicyWings>();

            if (monsterModel == null) continue;

            var monster = await CreatureCmd.Add(monsterModel.ToMutable(), combatState, CombatSide.Enemy);

            if (monster != null)
            {
                var monsterNode = NCombatRoom.Instance?.GetCreatureNode(monster);
                // A minion added without a node stays at its default position, and no offset is
                // recorded for it.
                if (monsterNode != null)
                {
                    // 拒绝采样生成随机偏移
                    Vector2 offset;
                    int attempts = 0;
                    do
                    {
                        // With NextDouble in [0,1), x falls in (-600,-250] and y in (-450,-200],
                        // placing minions left of and above the boss in Godot's y-down 2D space.
                        float xOffset = (float)(rng.NextDouble() * -350 - 250);
                        float yOffset = (float)(rng.NextDouble() * -250 - 200);
                        offset = new Vector2(xOffset, yOffset);
                        attempts++;
                        // 检查与已有位置的距离，最小距离250像素
                    } while (attempts < 50 && occupied.Any(p => p.DistanceTo(offset) < 250f));

                    // The node gets an absolute position, but the relative offset is what is
                    // stored; the pruning step rebuilds the absolute position as boss position +
                    // offset in the same way.
                    monsterNode.Position = bossNode.Position + offset;

                    // 将新位置加入占用列表
                    occupied.Add(offset);                }
            }
        }
    }

    private async Task LightAttackMove(System.Collections.Generic.IReadOnlyList<Creature> targets)
    {
        TalkCmd.Play(L10NMonsterLookup("EVREVEL_MONSTER_MLJLBOSS.moves.LIGHT_ATTACK.banter"), Creature, VfxColor.Blue);
        PlayAttackSound();
        await CreatureCmd.TriggerAnim(Creature, "attack1", 0.1f);
        await Cmd.Wait(1f);
        var hasRage = Creature.HasPower<Rage>();
        var hasFull = Creature.HasPower<Full>();
        var animName = hasFull ? "dj3" : (hasRage ? "dj2" : "dj1");
        await CreatureCmd.TriggerAnim(Creature, animName, 0.1f);
        // The intent for this move hard-codes 2 hits, so the hit count here must stay in step with
        // the MultiAttackIntent built in GenerateMoveStateMachine.
        await DamageCmd.Attack(LightAttackDamage)
            .FromMonster(this)
            .WithHitCount(2)
            .WithAttackerFx(null, AttackSfx)
            .WithHitFx("vfx/vfx_attack_slash")
            .Execute();
    }

    private async Task HeavyAttackMove(System.Collections.Generic.IReadOnlyList<Creature> targets)
    {
        TalkCmd.Play(L10NMonsterLookup("EVREVEL_MONSTER_MLJLBOSS.moves.HEAVY_ATTACK.banter"), Creature, VfxColor.Default);
        PlayAttackSound();
        await CreatureCmd.TriggerAnim(Creature, "attack1", 0.1f);
        await Cmd.Wait(1f);
        var hasRage = Creature.HasPower<Rage>();
        var hasFull = Creature.HasPower<Full>();
        var animName = hasFull ? "dj3" : (hasRage ? "dj2" : "dj1");
        await CreatureCmd.TriggerAnim(Creature, animName, 0.1f);
        await DamageCmd.Attack(HeavyAttackDamage)
            .FromMonster(this)
            .WithAttackerFx(null, AttackSfx)
            .WithHitFx("vfx/vfx_attack_blunt")
            .Execute();
    }

    private async Task FinalAttackMove(System.Collections.Generic.IReadOnlyList<Creature> targets)
    {
        TalkCmd.Play(L10NMonsterLookup("EVREVEL_MONSTER_MLJLBOSS.moves.FINAL_ATTACK.banter"), Creature, VfxColor.Orange);
        PlayAttackSound();
        await CreatureCmd.TriggerAnim(Creature, "attack1", 0.1f);
        await Cmd.Wait(1f);
        var hasRage = Creature.HasPower<Rage>();
        var hasFull = Creature.HasPower<Full>();
        var animName = hasFull ? "dj3" : (hasRage ? "dj2" : "dj1");
        await CreatureCmd.TriggerAnim(Creature, animName, 0.1f);
        await DamageCmd.Attack(FinalAttackDamage)
            .FromMonster(this)
            .WithHitCount(FinalAttackRepeats)
            .WithAttackerFx(null, AttackSfx)
            .WithHitFx("vfx/vfx_attack_blunt")
            .Execute();
    }

    private async Task EscapeMove(System.Collections.Generic.IReadOnlyList<Creature> targets)
    {
        TalkCmd.Play(L10NMonsterLookup("EVREVEL_MONSTER_MLJLBOSS.moves.ESCAPE.banter"), Creature, VfxColor.Blue);
        await CreatureCmd.Escape(Creature);
    }

    public override async Task AfterDeath(PlayerChoiceContext choiceContext, Creature creature, bool wasRemovalPrevented, float deathAnimLength)
    {
        // The die1 animation plays only when the node still exists inside the scene tree; the base
        // handler always runs afterwards, with the same arguments.
        var creatureNode = creature.GetCreatureNode();
        if (creatureNode != null && creatureNode.IsInsideTree())
        {
            await CreatureCmd.TriggerAnim(creature, "die1", 0.1f);
        }
        await base.AfterDeath(choiceContext, creature, wasRemovalPrevented, deathAnimLength);
    }
}
