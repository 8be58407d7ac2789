// Stand-in for the host game: a monster's moves as a state machine (each state a move with intents and a follow-up).
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.MonsterMoves.Intents;

namespace MegaCrit.Sts2.Core.MonsterMoves.MonsterMoveStateMachine;

public class MonsterState(string id)
{
    public string Id { get; } = id;

    /// <summary>The state after this one; when null, FollowUpStateId names it.</summary>
    public MonsterState? FollowUpState { get; set; }

    public string? FollowUpStateId { get; init; }

    public override string ToString() => Id;
}

public class MoveState(string id, Func<IReadOnlyList<Creature>, Task> move, params AbstractIntent[] intents) : MonsterState(id)
{
    public IReadOnlyList<AbstractIntent> Intents { get; } = intents;

    /// <summary>When set, the machine does not leave this state before it was performed once.</summary>
    public bool MustPerformOnceBeforeTransitioning { get; init; }

    public Func<IReadOnlyList<Creature>, Task> Move { get; } = move;
}

public class MonsterMoveStateMachine
{
    private MoveState _currentState;
    private bool _performedCurrent;

    public MonsterMoveStateMachine(IEnumerable<MonsterState> states, MoveState initialState)
    {
        foreach (var state in states) States[state.Id] = state;
        States.TryAdd(initialState.Id, initialState);
        _currentState = initialState;
    }

    public Dictionary<string, MonsterState> States { get; } = new();

    public MoveState CurrentState => _currentState;

    /// <summary>Makes the given state the next move; unless forced, a state that must be performed first stays.</summary>
    public void SetNext(MoveState state, bool force)
    {
        if (!force && _currentState.MustPerformOnceBeforeTransitioning && !_performedCurrent) return;
        _currentState = state;
        _performedCurrent = false;
    }

    /// <summary>Performs the current move on the targets, then moves to its follow-up.</summary>
    public async Task Perform(IReadOnlyList<Creature> targets)
    {
        var performed = _currentState;
        await performed.Move(targets);
        _performedCurrent = true;
        if (_currentState != performed) return;
        var next = performed.FollowUpState
                   ?? (performed.FollowUpStateId != null && States.TryGetValue(performed.FollowUpStateId, out var s) ? s : null);
        while (next is not null and not MoveState)
        {
            next = next.FollowUpState
                   ?? (next.FollowUpStateId != null && States.TryGetValue(next.FollowUpStateId, out var n) ? n : null);
        }
        if (next is MoveState move)
        {
            _currentState = move;
            _performedCurrent = false;
        }
    }
}
