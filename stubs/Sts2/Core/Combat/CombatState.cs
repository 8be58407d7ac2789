// Stand-in for the host game: one fight's state (players, enemies, side, round) and its history of card plays.
using MegaCrit.Sts2.Core.Combat.History.Entries;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Rooms;
using MegaCrit.Sts2.Core.Runs;

namespace MegaCrit.Sts2.Core.Combat;

/// <summary>Creates cards owned by a player in some scope (a fight, or the run).</summary>
public interface ICardScope
{
    CardModel CreateCard(CardModel card, Player owner);
}

public interface ICombatState : ICardScope
{
    IEnumerable<Creature> Creatures { get; }
    IEnumerable<Creature> HittableEnemies { get; }
    IReadOnlyList<Player> Players { get; }
    CombatSide CurrentSide { get; }
    IRunState RunState { get; }
}

public class CombatState : ICombatState
{
    internal CombatState(IRunState runState, CombatRoom room)
    {
        RunState = runState;
        Room = room;
    }

    public IRunState RunState { get; }

    public CombatRoom Room { get; }

    public IReadOnlyList<Player> Players => RunState.Players;

    internal readonly List<Creature> EnemyList = [];

    /// <summary>The enemies still in the fight.</summary>
    public IReadOnlyList<Creature> Enemies => EnemyList;

    /// <summary>Every creature in the fight: the players', then the enemies.</summary>
    public IEnumerable<Creature> Creatures => [.. Players.Select(p => p.Creature), .. EnemyList];

    public IReadOnlyList<Creature> HittableEnemies => EnemyList.Where(e => e.IsAlive).ToList();

    IEnumerable<Creature> ICombatState.HittableEnemies => HittableEnemies;

    public CombatSide CurrentSide { get; internal set; }

    public int RoundNumber { get; internal set; }

    public bool IsLiveCombat() => CombatManager.Instance.State == this && CombatManager.Instance.IsInProgress;

    /// <summary>A new mutable card of type T owned by the player (not yet in a pile).</summary>
    public T CreateCard<T>(Player owner) where T : CardModel => (T)CreateCard(ModelDb.Card<T>(), owner);

    public CardModel CreateCard(CardModel card, Player owner)
    {
        var created = ((CardModel)card.CanonicalInstance).ToMutable();
        created.Owner = owner;
        return created;
    }

    /// <summary>Makes a card part of this fight for the player (it is placed in a pile afterwards).</summary>
    public void AddCard(CardModel card, Player owner) => card.Owner = owner;
}

public class CombatHistory
{
    internal readonly List<CardPlayStartedEntry> Started = [];
    internal readonly List<CardPlayFinishedEntry> Finished = [];

    public IEnumerable<CardPlayStartedEntry> CardPlaysStarted => Started;

    public IEnumerable<CardPlayFinishedEntry> CardPlaysFinished => Finished;
}
