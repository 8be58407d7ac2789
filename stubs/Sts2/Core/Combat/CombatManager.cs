// Stand-in for the host game: runs a fight: set-up, the turn loop, card plays, potions, monster turns, victory and defeat.
using MegaCrit.Sts2.Core.Combat.History.Entries;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Entities.Potions;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Hooks;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Rewards;
using MegaCrit.Sts2.Core.Rooms;
using MegaCrit.Sts2.Core.Runs;

namespace MegaCrit.Sts2.Core.Combat;

public class CombatManager
{
    public static CombatManager Instance { get; } = new();

    public bool IsInProgress { get; private set; }

    public bool IsOverOrEnding { get; private set; }

    public CombatHistory History { get; private set; } = new();

    public CombatState? State { get; private set; }

    /// <summary>How the last fight ended: true won, false lost, null not ended.</summary>
    public bool? LastOutcome { get; private set; }

    private readonly HashSet<Player> _endTurnRequests = [];

    /// <summary>Plays and potions being resolved: the fight ends only once they have finished.</summary>
    private int _actionsRunning;

    /// <summary>Payments a framework adds, made before OnPlay with the energy (for example a secondary resource cost).</summary>
    public static List<Func<CardPlay, Task>> ExtraPayments { get; } = [];

    internal void Reset()
    {
        IsInProgress = false;
        IsOverOrEnding = false;
        State = null;
        LastOutcome = null;
        History = new CombatHistory();
        _actionsRunning = 0;
    }

    /// <summary>Sets the fight up (deck copies shuffled into the draw pile, innate cards on top, monsters added), then the first player turn.</summary>
    public async Task StartCombat(IRunState run, CombatRoom room, IReadOnlyList<MonsterModel> monsters)
    {
        var state = new CombatState(run, room);
        State = state;
        History = new CombatHistory();
        IsOverOrEnding = false;
        LastOutcome = null;
        IsInProgress = true;
        if (NCombatRoom.Instance is { } shown)
        {
            foreach (var node in shown.GetChildren().OfType<NCreature>().ToList()) shown.RemoveChild(node);
        }
        foreach (var player in run.Players)
        {
            ShowInRoom(player.Creature);
            var combat = new PlayerCombatState(player);
            player.PlayerCombatState = combat;
            player.Creature.CombatState = state;
            player.Creature.Block = 0;
            var copies = player.Deck.Cards.Select(card =>
            {
                var copy = card.CreateClone();
                copy.DeckVersion = card;
                copy.Owner = player;
                return copy;
            }).ToList();
            var shuffled = run.Rng.Shuffle.Shuffle(copies);
            foreach (var card in shuffled.Where(c => c.Keywords.Contains(CardKeyword.Innate)).Concat(
                         shuffled.Where(c => !c.Keywords.Contains(CardKeyword.Innate))))
            {
                combat.DrawPile.Insert(card, CardPilePosition.Bottom, null);
            }
        }
        foreach (var monster in monsters) await AddMonster(state, monster, CombatSide.Enemy);
        await Hook.Each(state, l => l.BeforeCombatStartLate());
        if (await CheckEnd()) return;
        await StartPlayerTurn();
    }

    /// <summary>Adds a monster: HP rolled in its range, its moves set up, then AfterAddedToRoom.</summary>
    internal async Task<Creature> AddMonster(CombatState state, MonsterModel monster, CombatSide side)
    {
        if (!monster.IsMutable) monster = monster.ToMutable();
        var hp = state.RunState.Rng.Monsters.NextInt(monster.MinInitialHp, monster.MaxInitialHp + 1);
        var creature = new Creature(null, monster, hp, side) { CombatState = state };
        monster.Creature = creature;
        monster.SetUpMoves();
        state.EnemyList.Add(creature);
        ShowInRoom(creature);
        await monster.AfterAddedToRoom();
        return creature;
    }

    /// <summary>While a host shows the combat room (NCombatRoom.Instance set), each creature of the fight has its node there.</summary>
    private static void ShowInRoom(Creature creature) => NCombatRoom.Instance?.AddChild(new NCreature { Entity = creature });

    private static IReadOnlyList<Creature> PlayerCreatures(CombatState state) =>
        state.Players.Select(p => p.Creature).Where(c => c.IsAlive).ToList();

    /// <summary>
    /// Player side start: block cleared, each player's turn number counted, BeforeSideTurnStart, AfterSideTurnStart;
    /// per player energy refilled to the (modified) max, BeforeHandDraw, the draw of 5, AfterPlayerTurnStart(Late).
    /// </summary>
    public async Task StartPlayerTurn()
    {
        var state = State!;
        state.RoundNumber++;
        state.CurrentSide = CombatSide.Player;
        _endTurnRequests.Clear();
        var ctx = new ThrowingPlayerChoiceContext();
        var participants = PlayerCreatures(state);
        foreach (var creature in participants) creature.Block = 0;
        foreach (var player in state.Players) player.PlayerCombatState!.TurnNumber++;
        await Hook.Each(state, l => l.BeforeSideTurnStart(ctx, CombatSide.Player, participants, state));
        await Hook.Each(state, l => l.AfterSideTurnStart(CombatSide.Player, participants, state));
        foreach (var player in state.Players)
        {
            var combat = player.PlayerCombatState!;
            combat.MaxEnergy = (int)Hook.ModifyMaxEnergy(player, player.Character.MaxEnergy);
            combat.Energy = combat.MaxEnergy;
            await Hook.Each(state, l => l.BeforeHandDraw(player, ctx, state));
            if (!IsInProgress) return;
            await CardPileCmd.Draw(ctx, 5, player, fromHandDraw: true);
            await Hook.Each(state, l => l.AfterPlayerTurnStart(ctx, player));
            await Hook.Each(state, l => l.AfterPlayerTurnStartLate(ctx, player));
        }
        await CheckEnd();
    }

    /// <summary>Plays a card from hand on a target (a Self card on its owner), if it can be played (any unplayable reason stops it).</summary>
    public async Task<UnplayableReason> PlayCard(CardModel card, Creature? target)
    {
        if (!IsInProgress || State?.CurrentSide != CombatSide.Player) return UnplayableReason.NotInHand;
        card.CanPlay(out var reason, out _);
        if (reason != UnplayableReason.None) return reason;
        if (card.TargetType is TargetType.AnyEnemy && (target == null || !target.IsAlive || target.Side != CombatSide.Enemy))
            target = State.HittableEnemies.FirstOrDefault();
        else if (card.TargetType is TargetType.Self || card.TargetType is TargetType.AnyPlayer or TargetType.AnyAlly && target == null)
            target = card.Owner!.Creature;
        await ExecutePlay(card, target, AutoPlayType.None, payCosts: true, forceExhaust: false);
        if (card.Owner != null && _endTurnRequests.Remove(card.Owner) && IsInProgress) await EndPlayerTurn();
        return UnplayableReason.None;
    }

    /// <summary>
    /// A play: OnEnqueuePlayVfx, BeforeCardPlayed, payment, the card to the play pile, OnPlay (replays too),
    /// the card to exhaust / out (powers) / discard unless OnPlay moved it, the play recorded as finished, AfterCardPlayed.
    /// </summary>
    internal async Task ExecutePlay(CardModel card, Creature? target, AutoPlayType autoPlayType, bool payCosts, bool forceExhaust)
    {
        if (autoPlayType != AutoPlayType.None) target ??= AutoPlayTarget(card);
        _actionsRunning++;
        try { await ResolvePlay(card, target, autoPlayType, payCosts, forceExhaust); }
        finally { _actionsRunning--; }
        await CheckEnd();
    }

    private async Task ResolvePlay(CardModel card, Creature? target, AutoPlayType autoPlayType, bool payCosts, bool forceExhaust)
    {
        var state = State;
        var owner = card.Owner;
        if (state == null || owner?.PlayerCombatState == null || !IsInProgress) return;
        var ctx = new ThrowingPlayerChoiceContext();
        var play = new CardPlay(card, target, autoPlayType != AutoPlayType.None);
        await card.OnEnqueuePlayVfx(target);
        await Hook.Each(state, l => l.BeforeCardPlayed(play));
        var combat = owner.PlayerCombatState;
        if (card.IsEnergyCostX)
        {
            card.SetXValue(combat.Energy);
            if (payCosts) combat.Energy = 0;
        }
        else if (payCosts)
        {
            play.EnergySpent = card.GetEnergyCostWithModifiers();
            combat.Energy -= play.EnergySpent;
        }
        if (payCosts)
        {
            foreach (var pay in ExtraPayments) await pay(play);
        }
        card.EnergyCost.OnPlayed();
        await CardPileCmd.Move(card, PileType.Play, CardPilePosition.Bottom, null, entersCombat: card.Pile == null);
        History.Started.Add(new CardPlayStartedEntry(play, state.RoundNumber, state.CurrentSide));
        for (var i = 0; i <= card.BaseReplayCount && IsInProgress; i++) await card.InvokeOnPlay(ctx, play);
        if (card.Pile?.Type == PileType.Play)
        {
            if (forceExhaust || card.Keywords.Contains(CardKeyword.Exhaust)) await CardCmd.Exhaust(ctx, card);
            else if (card.Type == CardType.Power) await CardPileCmd.RemoveFromCombat(card);
            else await CardPileCmd.Move(card, PileType.Discard, CardPilePosition.Bottom, null, entersCombat: false);
        }
        History.Finished.Add(new CardPlayFinishedEntry(play, state.RoundNumber, state.CurrentSide));
        await Hook.Each(state, l => l.AfterCardPlayed(ctx, play));
    }

    /// <summary>The target of an auto-play given none: a random hittable enemy for a single-enemy card, the owner for a self or ally card.</summary>
    private Creature? AutoPlayTarget(CardModel card) => card.TargetType switch
    {
        TargetType.AnyEnemy when State?.HittableEnemies is { Count: > 0 } enemies => State.RunState.Rng.CombatTargets.NextItem(enemies),
        TargetType.Self or TargetType.AnyPlayer or TargetType.AnyAlly => card.Owner?.Creature,
        _ => null,
    };

    internal void RequestEndTurn(Player player) => _endTurnRequests.Add(player);

    /// <summary>Uses a potion in the fight (or, when its usage allows, outside one).</summary>
    public async Task<bool> UsePotion(PotionModel potion, Creature? target)
    {
        if (potion.TargetType is TargetType.Self or TargetType.AnyPlayer && target == null) target = potion.Owner.Creature;
        if (potion.TargetType is TargetType.AnyEnemy && target == null) target = State?.HittableEnemies.FirstOrDefault();
        bool used;
        _actionsRunning++;
        try { used = await PotionCmd.Use(potion, target); }
        finally { _actionsRunning--; }
        if (used && IsInProgress) await CheckEnd();
        return used;
    }

    /// <summary>
    /// Player side end: each player's post-play phase (AfterAutoPostPlayPhaseEntered), BeforeSideTurnEnd, each in-hand turn-end effect, ethereal cards exhausted, the rest of
    /// the hand discarded unless retained, AfterSideTurnEnd; an extra turn if a listener asks; otherwise the enemy
    /// side (each monster's move), then the next player turn.
    /// </summary>
    public async Task EndPlayerTurn()
    {
        var state = State;
        if (state == null || !IsInProgress || state.CurrentSide != CombatSide.Player) return;
        var ctx = new ThrowingPlayerChoiceContext();
        var participants = PlayerCreatures(state);
        foreach (var player in state.Players) await Hook.Each(state, l => l.AfterAutoPostPlayPhaseEntered(ctx, player));
        await Hook.Each(state, l => l.BeforeSideTurnEnd(ctx, CombatSide.Player, participants));
        if (await CheckEnd()) return;
        foreach (var player in state.Players)
        {
            var hand = player.PlayerCombatState!.Hand;
            foreach (var card in hand.Cards.Where(c => c.HasTurnEndInHandEffect).ToList())
            {
                if (card.Pile == hand) await card.InvokeOnTurnEndInHand(ctx);
            }
            if (await CheckEnd()) return;
            foreach (var card in hand.Cards.ToList())
            {
                if (card.Keywords.Contains(CardKeyword.Ethereal)) await CardCmd.Exhaust(ctx, card, causedByEthereal: true);
                else if (!card.Keywords.Contains(CardKeyword.Retain)) await CardCmd.Discard(ctx, card);
            }
            foreach (var card in player.PlayerCombatState.AllCards) card.EnergyCost.OnTurnEnded();
        }
        await Hook.Each(state, l => l.AfterSideTurnEnd(ctx, CombatSide.Player, participants));
        if (await CheckEnd()) return;
        foreach (var player in state.Players)
        {
            if (!Hook.ListenersFor(player).Any(l => l.ShouldTakeExtraTurn(player))) continue;
            await StartPlayerTurn();
            await Hook.Each(state, l => l.AfterTakingExtraTurn(player));
            return;
        }
        await RunEnemyTurn();
        if (IsInProgress) await StartPlayerTurn();
    }

    private async Task RunEnemyTurn()
    {
        var state = State!;
        var ctx = new ThrowingPlayerChoiceContext();
        state.CurrentSide = CombatSide.Enemy;
        var enemies = state.EnemyList.Where(e => e.IsAlive).ToList();
        foreach (var enemy in enemies) enemy.Block = 0;
        await Hook.Each(state, l => l.BeforeSideTurnStart(ctx, CombatSide.Enemy, enemies, state));
        await Hook.Each(state, l => l.AfterSideTurnStart(CombatSide.Enemy, enemies, state));
        if (await CheckEnd()) return;
        foreach (var enemy in enemies)
        {
            if (!enemy.IsAlive || enemy.Monster?.MoveStateMachine is not { } moves) continue;
            if (enemy.IsStunned)
            {
                enemy.IsStunned = false;
                continue;
            }
            await moves.Perform(PlayerCreatures(state));
            if (await CheckEnd()) return;
        }
        await Hook.Each(state, l => l.BeforeSideTurnEnd(ctx, CombatSide.Enemy, enemies));
        await Hook.Each(state, l => l.AfterSideTurnEnd(ctx, CombatSide.Enemy, enemies));
        await CheckEnd();
    }

    /// <summary>After a creature died or escaped: an enemy leaves the fight; minions leave with the last enemy that is none.</summary>
    internal async Task AfterCreatureLeft(Creature creature)
    {
        if (State != null && creature.Monster != null) State.EnemyList.Remove(creature);
        if (State != null && creature.Monster != null && !creature.HasPower<MinionPower>()
            && State.EnemyList.Where(e => e.IsAlive).ToList() is { Count: > 0 } left && left.All(e => e.HasPower<MinionPower>()))
        {
            foreach (var minion in left) await CreatureCmd.Escape(minion, true);
        }
        await CheckEnd();
    }

    /// <summary>
    /// Ends the fight when every player or every enemy is gone (once no play or potion is resolving); true when it has ended.
    /// On a win the deck cards hear AfterCombatEnd too (after the fight's listeners).
    /// </summary>
    public async Task<bool> CheckEnd()
    {
        var state = State;
        if (state == null || !IsInProgress) return true;
        if (IsOverOrEnding || _actionsRunning > 0) return false;
        if (state.Players.All(p => p.Creature.IsDead))
        {
            IsOverOrEnding = true;
            IsInProgress = false;
            LastOutcome = false;
            RunManager.Instance.EndRun(false);
            return true;
        }
        if (state.EnemyList.Any(e => e.IsAlive)) return false;
        IsOverOrEnding = true;
        var room = state.Room;
        await Hook.Each(state, l => l.AfterCombatVictory(room));
        // The deck's cards hear the end of the fight too (a card that counts fights from the deck).
        await Hook.Each([.. Hook.Listeners(state), .. state.Players.SelectMany(p => p.Deck.Cards)], l => l.AfterCombatEnd(room));
        IsInProgress = false;
        LastOutcome = true;
        var run = (RunState)state.RunState;
        run.Victories[room.RoomType] = run.Victories.GetValueOrDefault(room.RoomType) + 1;
        foreach (var player in state.Players)
        {
            foreach (var card in player.PlayerCombatState!.AllCards) card.EnergyCost.OnCombatEnded();
            player.PlayerCombatState = null;
            player.Creature.CombatState = null;
            player.Creature.Block = 0;
            player.Creature.PowerList.Clear();
            var rewards = new List<Reward>
            {
                new GoldReward(room.RoomType == RoomType.Elite ? 30 : room.RoomType == RoomType.Boss ? 100 : 15, player),
                new CardReward(CardCreationOptions.ForRoom(player, room.RoomType), 3, player),
            };
            rewards.AddRange(room.ExtraRewards.Where(e => e.player == player).Select(e => e.reward));
            foreach (var listener in Hook.ListenersFor(player)) listener.TryModifyRewards(player, rewards, room);
            run.PendingRewards.AddRange(rewards);
        }
        return true;
    }
}
