// Stand-in for the host game: a player of a run (character, creature, deck, relics, potions, gold) and its combat state.
using System.Runtime.CompilerServices;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Runs;
using MegaCrit.Sts2.Core.Unlocks;

namespace MegaCrit.Sts2.Core.Entities.Players;

public class Player
{
    public Player(CharacterModel character, IRunState runState)
    {
        Character = character;
        RunState = runState;
        Creature = new Creature(this, null, character.StartingHp, CombatSide.Player);
        Deck = new CardPile(PileType.Deck, this);
        Gold = character.StartingGold;
    }

    public CharacterModel Character { get; }
    public IRunState RunState { get; }
    public Creature Creature { get; }
    public CardPile Deck { get; }
    public int Gold { get; internal set; }
    public UnlockState UnlockState => UnlockState.Current;

    public PlayerCombatState? PlayerCombatState { get; internal set; }

    internal readonly List<RelicModel> RelicList = [];
    public IReadOnlyList<RelicModel> Relics => RelicList;

    public T? GetRelic<T>() where T : RelicModel => RelicList.OfType<T>().FirstOrDefault();

    public CardPile GetPile(PileType type) => type switch
    {
        PileType.Deck => Deck,
        _ => PlayerCombatState?.GetPile(type) ?? throw new InvalidOperationException($"No {type} pile outside combat."),
    };

    /// <summary>The deck, and the combat piles during a fight.</summary>
    public IEnumerable<CardPile> Piles =>
        PlayerCombatState == null ? [Deck] : [Deck, .. PlayerCombatState.AllPiles];

    // ---- Potions ----

    public int MaxPotionCount { get; internal set; } = 3;

    internal readonly List<PotionModel> PotionList = [];

    public IReadOnlyList<PotionModel> Potions => PotionList;

    public bool HasOpenPotionSlots => PotionList.Count < MaxPotionCount;

    public int GetPotionSlotIndex(PotionModel potion) => PotionList.IndexOf(potion);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddPotionInternal(PotionModel potion)
    {
        potion.Owner = this;
        PotionList.Add(potion);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DiscardPotionInternal(PotionModel potion, bool silent) => PotionList.Remove(potion);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RemoveUsedPotionInternal(PotionModel potion) => PotionList.Remove(potion);

    public override string ToString() => Character.GetType().Name;
}

/// <summary>A player's state in one fight: piles, energy and turn number.</summary>
public class PlayerCombatState
{
    internal PlayerCombatState(Player player)
    {
        Player = player;
        DrawPile = new CardPile(PileType.Draw, player);
        Hand = new CardPile(PileType.Hand, player);
        DiscardPile = new CardPile(PileType.Discard, player);
        ExhaustPile = new CardPile(PileType.Exhaust, player);
        PlayPile = new CardPile(PileType.Play, player);
    }

    public Player Player { get; }
    public CardPile DrawPile { get; }
    public CardPile Hand { get; }
    public CardPile DiscardPile { get; }
    public CardPile ExhaustPile { get; }
    public CardPile PlayPile { get; }

    public int Energy { get; internal set; }
    public int MaxEnergy { get; internal set; }
    public int TurnNumber { get; internal set; }

    public IEnumerable<CardPile> AllPiles => [DrawPile, Hand, DiscardPile, ExhaustPile, PlayPile];

    /// <summary>Every card in the combat piles.</summary>
    public IEnumerable<CardModel> AllCards => AllPiles.SelectMany(p => p.Cards);

    public CardPile GetPile(PileType type) => type switch
    {
        PileType.Draw => DrawPile,
        PileType.Hand => Hand,
        PileType.Discard => DiscardPile,
        PileType.Exhaust => ExhaustPile,
        PileType.Play => PlayPile,
        _ => throw new ArgumentOutOfRangeException(nameof(type), type, null),
    };

    public const int BaseMaxHandSize = 10;

    /// <summary>Modifiers a framework adds to the hand size limit (player, current limit) → new limit.</summary>
    public static List<Func<Player, int, int>> MaxHandSizeModifiers { get; } = [];

    public int MaxHandSize => MaxHandSizeModifiers.Aggregate(BaseMaxHandSize, (size, modifier) => modifier(Player, size));
}
