// Stand-in for the host game: the monster model (HP range, move state machine, room hooks).
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.MonsterMoves.MonsterMoveStateMachine;
using MoveMachine = MegaCrit.Sts2.Core.MonsterMoves.MonsterMoveStateMachine.MonsterMoveStateMachine;

namespace MegaCrit.Sts2.Core.Models;

public abstract class MonsterModel : AbstractModel
{
    public Creature Creature { get; internal set; } = null!;

    public abstract int MinInitialHp { get; }
    public abstract int MaxInitialHp { get; }

    public virtual string AttackSfx => "event:/sfx/enemy/attack";

    public MoveMachine? MoveStateMachine { get; private set; }

    /// <summary>The move the monster will perform on its next turn.</summary>
    public MoveState? NextMove => MoveStateMachine?.CurrentState;

    protected abstract MoveMachine GenerateMoveStateMachine();

    internal void SetUpMoves() => MoveStateMachine = GenerateMoveStateMachine();

    public virtual Task AfterAddedToRoom() => Task.CompletedTask;

    public void SetMoveImmediate(MoveState state, bool forceTransition = false) =>
        MoveStateMachine?.SetNext(state, forceTransition);

    public LocString L10NMonsterLookup(string key) => new("monsters", key);

    public MonsterModel ToMutable() => (MonsterModel)CreateMutable();
}

public abstract class EncounterModel : AbstractModel
{
    public abstract global::MegaCrit.Sts2.Core.Rooms.RoomType RoomType { get; }

    public virtual IEnumerable<MonsterModel> AllPossibleMonsters => [];

    /// <summary>The monsters of one fight with their slot names; may be empty.</summary>
    protected abstract IReadOnlyList<(MonsterModel monster, string? slotName)> GenerateMonsters();

    public IReadOnlyList<(MonsterModel monster, string? slotName)> CreateMonsters() => GenerateMonsters();
}

/// <summary>An act: holds the encounters that can appear in it.</summary>
public abstract class ActModel : AbstractModel
{
    public List<EncounterModel> Encounters { get; } = [];
}
