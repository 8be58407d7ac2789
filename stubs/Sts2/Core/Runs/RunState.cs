// Stand-in for the host game: a run (players, seeded randomness, current room, pending rewards) and the run manager.
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Entities.RestSite;
using MegaCrit.Sts2.Core.Hooks;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Random;
using MegaCrit.Sts2.Core.Rewards;
using MegaCrit.Sts2.Core.Rooms;
using MegaCrit.Sts2.Core.Saves.Runs;

namespace MegaCrit.Sts2.Core.Runs;

public interface IRunState : ICardScope
{
    RunRngSet Rng { get; }
    CardMultiplayerConstraint CardMultiplayerConstraint { get; }
    AbstractRoom? CurrentRoom { get; }
    IReadOnlyList<Player> Players { get; }
    int CurrentActIndex { get; }
    int AscensionLevel { get; }
    List<Reward> PendingRewards { get; }
    T CreateCard<T>(Player owner) where T : CardModel;
    CardModel LoadCard(SerializableCard card, Player owner);
}

/// <summary>The run's random streams, each seeded from the run seed.</summary>
public class RunRngSet(int seed)
{
    public int Seed { get; } = seed;
    public Rng Shuffle { get; } = new(seed + 1);
    public Rng CombatCardSelection { get; } = new(seed + 2);
    public Rng CombatCardGeneration { get; } = new(seed + 3);
    public Rng CombatTargets { get; } = new(seed + 4);
    public Rng CombatPotionGeneration { get; } = new(seed + 5);
    public Rng Rewards { get; } = new(seed + 6);
    public Rng Monsters { get; } = new(seed + 7);
}

public class RunState : IRunState
{
    public RunState(int seed) => Rng = new RunRngSet(seed);

    public RunRngSet Rng { get; }
    public CardMultiplayerConstraint CardMultiplayerConstraint => CardMultiplayerConstraint.None;
    public AbstractRoom? CurrentRoom { get; internal set; }
    internal readonly List<Player> PlayerList = [];
    public IReadOnlyList<Player> Players => PlayerList;
    public int CurrentActIndex { get; set; }
    public int AscensionLevel { get; set; }
    public List<Reward> PendingRewards { get; } = [];

    /// <summary>Fights won in the run, by room type.</summary>
    public Dictionary<RoomType, int> Victories { get; } = new();

    public bool IsOver { get; internal set; }
    public bool IsVictory { get; internal set; }

    public T CreateCard<T>(Player owner) where T : CardModel => (T)CreateCard(ModelDb.Card<T>(), owner);

    public CardModel CreateCard(CardModel card, Player owner)
    {
        var created = ((CardModel)card.CanonicalInstance).ToMutable();
        created.Owner = owner;
        return created;
    }

    public CardModel LoadCard(SerializableCard card, Player owner)
    {
        var loaded = card.ToCard();
        loaded.Owner = owner;
        return loaded;
    }
}

/// <summary>Starts runs and moves them from room to room; the host's part that the example and tests drive.</summary>
public class RunManager
{
    public static RunManager Instance { get; } = new();

    public RunState? State { get; private set; }

    public IRunState? DebugOnlyGetState() => State;

    /// <summary>A new run as the character: starting HP, gold, deck and relics (each relic then AfterObtained).</summary>
    public async Task<Player> StartRun(CharacterModel character, int seed = 1)
    {
        CombatManager.Instance.Reset();
        GameActions.Multiplayer.PlayerChoices.Clear();
        State = new RunState(seed);
        return await AddPlayer(character);
    }

    /// <summary>Another player (co-op) joins the run as the character, set up as at run start; it fights from the next fight on.</summary>
    public async Task<Player> AddPlayer(CharacterModel character)
    {
        var run = State ?? throw new InvalidOperationException("No run.");
        var player = new Player((CharacterModel)character.CanonicalInstance, run);
        run.PlayerList.Add(player);
        foreach (var card in player.Character.StartingDeck)
        {
            var copy = card.ToMutable();
            copy.Owner = player;
            player.Deck.Insert(copy, CardPilePosition.Bottom, null);
        }
        foreach (var relic in player.Character.StartingRelics) await RelicCmd.Obtain(relic, player);
        return player;
    }

    /// <summary>Enters a room: AfterRoomEntered for every listener; a combat room starts its fight.</summary>
    public async Task EnterRoom(AbstractRoom room, IReadOnlyList<MonsterModel>? monsters = null)
    {
        var run = State ?? throw new InvalidOperationException("No run.");
        run.CurrentRoom = room;
        await Hook.Each(Hook.Listeners(null, run.Players), l => l.AfterRoomEntered(room));
        switch (room)
        {
            case CombatRoom combat:
                var list = monsters ?? combat.Encounter?.CreateMonsters().Select(m => m.monster).ToList() ?? [];
                await CombatManager.Instance.StartCombat(run, combat, list);
                break;
            case EventRoom eventRoom:
                await eventRoom.Event.Begin(run.Players[0]);
                break;
        }
    }

    /// <summary>The rest-site options for the player: rest and smith, then the listeners' additions.</summary>
    public List<RestSiteOption> RestSiteOptions(Player player)
    {
        var options = new List<RestSiteOption> { new HealRestSiteOption(player), new SmithRestSiteOption(player) };
        foreach (var listener in Hook.ListenersFor(player)) listener.TryModifyRestSiteOptions(player, options);
        return options;
    }

    /// <summary>Takes the pending reward at the index; a reward that is not taken stays.</summary>
    public async Task<bool> TakeReward(int index)
    {
        var rewards = State!.PendingRewards;
        var reward = rewards[index];
        var taken = await reward.Select();
        if (taken) rewards.Remove(reward);
        return taken;
    }

    /// <summary>Ends the run once (its outcome is kept for unlock rules); its fights won join the profile's stats.</summary>
    public void EndRun(bool victory)
    {
        if (State == null || State.IsOver) return;
        State.IsOver = true;
        State.IsVictory = victory;
        var stats = Unlocks.UnlockState.Current.FightsWon;
        foreach (var player in State.Players)
        foreach (var (room, count) in State.Victories)
            stats[(player.Character.GetType(), room)] = stats.GetValueOrDefault((player.Character.GetType(), room)) + count;
        RunEnded?.Invoke(State);
    }

    /// <summary>Raised when a run ends (frameworks evaluate unlocks here).</summary>
    public static event Action<RunState>? RunEnded;
}
