// Stand-in for the host game: the card model (cost, keywords, upgrades, playability, play and end-of-turn hooks).
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Hooks;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Saves.Runs;

namespace MegaCrit.Sts2.Core.Models;

public abstract class CardModel : AbstractModel
{
    protected CardModel(int canonicalEnergyCost, CardType type, CardRarity rarity, TargetType targetType, bool showInCardLibrary = true)
    {
        Type = type;
        Rarity = rarity;
        TargetType = targetType;
        ShowInCardLibrary = showInCardLibrary;
        EnergyCost = new CardEnergyCost(this, canonicalEnergyCost);
    }

    public CardType Type { get; }
    public CardRarity Rarity { get; }
    public TargetType TargetType { get; }
    public bool ShowInCardLibrary { get; }

    public Player? Owner { get; set; }

    /// <summary>The pile the card is in now, null when in none.</summary>
    public CardPile? Pile { get; internal set; }

    public CombatState? CombatState => Owner?.Creature?.CombatState;

    public CardEnergyCost EnergyCost { get; private set; }

    public int UpgradeLevel { get; private set; }

    public bool IsUpgraded => UpgradeLevel > 0;

    public virtual int MaxUpgradeLevel => 1;

    public bool CanUpgrade => UpgradeLevel < MaxUpgradeLevel;

    /// <summary>The deck card a combat copy came from.</summary>
    public CardModel? DeckVersion { get; set; }

    public int BaseReplayCount { get; set; }

    public virtual IEnumerable<CardKeyword> CanonicalKeywords => [];

    private HashSet<CardKeyword>? _keywords;

    public IReadOnlySet<CardKeyword> Keywords => _keywords ??= [.. CanonicalKeywords];

    public void AddKeyword(CardKeyword keyword) => ((HashSet<CardKeyword>)Keywords).Add(keyword);

    public void RemoveKeyword(CardKeyword keyword) => ((HashSet<CardKeyword>)Keywords).Remove(keyword);

    protected virtual HashSet<CardTag> CanonicalTags => [];

    public IReadOnlySet<CardTag> Tags => CanonicalTags;

    public virtual string PortraitPath => string.Empty;

    public virtual bool CanBeGeneratedInCombat => true;
    public virtual bool CanBeGeneratedByModifiers => true;
    public virtual bool IsTransformable => true;
    public virtual bool GainsBlock => false;
    public virtual bool HasTurnEndInHandEffect => false;
    public virtual CardMultiplayerConstraint MultiplayerConstraint => CardMultiplayerConstraint.None;
    protected virtual bool HasEnergyCostX => false;
    public bool IsEnergyCostX => HasEnergyCostX;
    protected virtual bool IsPlayable => true;
    protected virtual bool ShouldGlowRedInternal => false;
    protected virtual bool ShouldGlowGoldInternal => false;
    public bool ShouldGlowRed => ShouldGlowRedInternal;
    public bool ShouldGlowGold => ShouldGlowGoldInternal;
    protected virtual IEnumerable<string> ExtraRunAssetPaths => [];
    protected virtual IEnumerable<IHoverTip> ExtraHoverTips => [];

    public IEnumerable<IHoverTip> HoverTips =>
        [.. ExtraHoverTips, .. Keywords.Where(k => k != CardKeyword.None).Select(HoverTipFactory.FromKeyword)];

    public IHoverTip EnergyHoverTip => HoverTipFactory.ForEnergy(this);

    public LocString SelectionScreenPrompt => new("cards", Id.Entry + ".selectionScreenPrompt");

    public CardPoolModel? Pool => ModelDb.PoolOf(this);

    public ICardScope CardScope => (ICardScope?)CombatState ?? (ICardScope)Owner!.RunState;

    protected virtual Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay) => Task.CompletedTask;
    protected virtual void OnUpgrade() { }
    protected virtual Task OnTurnEndInHand(PlayerChoiceContext choiceContext) => Task.CompletedTask;
    public virtual Task OnEnqueuePlayVfx(Creature? target) => Task.CompletedTask;

    internal Task InvokeOnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay) => OnPlay(choiceContext, cardPlay);
    internal Task InvokeOnTurnEndInHand(PlayerChoiceContext choiceContext) => OnTurnEndInHand(choiceContext);

    /// <summary>One upgrade step, while under MaxUpgradeLevel.</summary>
    internal bool UpgradeInternal()
    {
        if (!CanUpgrade) return false;
        UpgradeLevel++;
        OnUpgrade();
        return true;
    }

    private int _lastXValue;

    /// <summary>The energy paid as X by the play in progress.</summary>
    public int ResolveEnergyXValue() => _lastXValue;

    internal void SetXValue(int x) => _lastXValue = x;

    /// <summary>Free to play this turn; the cost itself (EnergyCost) is unchanged.</summary>
    public void SetToFreeThisTurn() => EnergyCost.FreeThisTurn = true;

    public void SetToFreeThisCombat() => EnergyCost.SetThisCombat(0);

    /// <summary>The energy this card costs now, after every listener's TryModifyEnergyCostInCombat.</summary>
    public int GetEnergyCostWithModifiers()
    {
        decimal cost = EnergyCost.GetResolved();
        if (CombatState != null) cost = Hook.ModifyEnergyCost(CombatState, this, cost);
        return EnergyCost.FreeThisTurn ? 0 : Math.Max(0, (int)cost);
    }

    /// <summary>Whether the card can be played now; reason collects every cause (flags).</summary>
    public bool CanPlay(out UnplayableReason reason, out AbstractModel? preventer)
    {
        reason = UnplayableReason.None;
        preventer = null;
        if (Keywords.Contains(CardKeyword.Unplayable) || (EnergyCost.Canonical < 0 && !HasEnergyCostX))
            reason |= UnplayableReason.Unplayable;
        if (!IsPlayable) reason |= UnplayableReason.NotPlayable;
        var combat = CombatState;
        if (Owner == null || combat == null || Pile?.Type != PileType.Hand)
        {
            reason |= UnplayableReason.NotInHand;
            return reason == UnplayableReason.None;
        }
        if (!HasEnergyCostX && GetEnergyCostWithModifiers() > Owner.PlayerCombatState!.Energy)
            reason |= UnplayableReason.NotEnoughEnergy;
        foreach (var listener in Hook.Listeners(combat))
        {
            if (listener.ShouldPlay(this, AutoPlayType.None)) continue;
            reason |= UnplayableReason.BlockedByListener;
            preventer ??= listener;
        }
        foreach (var check in ExtraPlayChecks) reason |= check(this);
        if (TargetType == TargetType.AnyEnemy && !combat.HittableEnemies.Any()) reason |= UnplayableReason.NoTarget;
        return reason == UnplayableReason.None;
    }

    /// <summary>Extra playability checks a framework adds (for example a secondary resource cost).</summary>
    public static List<Func<CardModel, UnplayableReason>> ExtraPlayChecks { get; } = [];

    /// <summary>The mutable copy a run uses, built fresh from this card's type.</summary>
    public CardModel ToMutable() => (CardModel)CreateMutable();

    /// <summary>A copy of this card as it is now (upgrades, keywords, costs).</summary>
    public CardModel CreateClone()
    {
        var clone = (CardModel)CopyModel();
        clone.Pile = null;
        return clone;
    }

    protected override void AfterCopied(AbstractModel original)
    {
        var card = (CardModel)original;
        EnergyCost = card.EnergyCost.CopyFor(this);
        _keywords = card._keywords == null ? null : [.. card._keywords];
    }

    public SerializableCard ToSerializable() => SerializableCard.From(this);

    public static CardModel FromSerializable(SerializableCard save) => save.ToCard();

    public override string ToString() => IsUpgraded ? GetType().Name + "+" : GetType().Name;
}

/// <summary>A card's energy cost: its base (Canonical) with combat and turn changes.</summary>
public class CardEnergyCost(CardModel card, int canonical)
{
    private readonly CardModel _card = card;

    /// <summary>The printed cost, upgrades included.</summary>
    public int Canonical { get; private set; } = canonical;

    private int _combatDelta;
    private int? _combatOverride;
    private int? _turnOverride;
    private bool _turnOverrideEndsOnPlay;

    /// <summary>Set by SetToFreeThisTurn: plays cost nothing until the turn ends.</summary>
    internal bool FreeThisTurn { get; set; }

    public void UpgradeBy(int amount) => Canonical = Math.Max(0, Canonical + amount);

    public void SetThisTurnOrUntilPlayed(int cost, bool reduceOnly = false)
    {
        if (reduceOnly && cost >= GetResolved()) return;
        _turnOverride = cost;
        _turnOverrideEndsOnPlay = true;
    }

    public void SetThisTurn(int cost)
    {
        _turnOverride = cost;
        _turnOverrideEndsOnPlay = false;
    }

    public void AddThisCombat(int amount, bool reduceOnly = false)
    {
        if (reduceOnly && amount > 0) return;
        _combatDelta += amount;
    }

    public void SetThisCombat(int cost) => _combatOverride = cost;

    /// <summary>The cost now, before listeners: a turn setting wins, then a combat setting, then base plus combat changes.</summary>
    public int GetResolved() => Math.Max(0, _turnOverride ?? _combatOverride ?? Canonical + _combatDelta);

    internal void OnPlayed()
    {
        if (_turnOverrideEndsOnPlay) _turnOverride = null;
    }

    internal void OnTurnEnded()
    {
        _turnOverride = null;
        FreeThisTurn = false;
    }

    internal void OnCombatEnded()
    {
        _turnOverride = null;
        _combatOverride = null;
        _combatDelta = 0;
        FreeThisTurn = false;
    }

    internal CardEnergyCost CopyFor(CardModel card) =>
        new(card, Canonical)
        {
            _combatDelta = _combatDelta, _combatOverride = _combatOverride, _turnOverride = _turnOverride,
            _turnOverrideEndsOnPlay = _turnOverrideEndsOnPlay, FreeThisTurn = FreeThisTurn,
        };

    public override string ToString() => GetResolved().ToString();
}
