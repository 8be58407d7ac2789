// Stand-in for the host game: the base of every model (card, power, relic, potion, event, monster, ...), its id and every listener hook.
using System.Text.RegularExpressions;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands.Builders;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Entities.RestSite;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Rewards;
using MegaCrit.Sts2.Core.Rooms;
using MegaCrit.Sts2.Core.Runs;
using MegaCrit.Sts2.Core.ValueProps;

namespace MegaCrit.Sts2.Core.Models;

/// <summary>A model's identity: its category and entry (the key localization and saves use).</summary>
public sealed record ModelId(string Category, string Entry)
{
    public override string ToString() => $"{Category}.{Entry}";

    /// <summary>UPPER_SNAKE of a class name: SpicyWings gives SPICY_WINGS.</summary>
    public static string Slugify(string name) =>
        Regex.Replace(Regex.Replace(name, "([a-z0-9])([A-Z])", "$1_$2"), "[^A-Za-z0-9]+", "_").Trim('_').ToUpperInvariant();
}

public abstract class AbstractModel
{
    protected AbstractModel()
    {
        Id = new ModelId(CategoryOf(GetType()), ModelId.Slugify(GetType().Name));
    }

    public ModelId Id { get; internal set; }

    /// <summary>False for the canonical instance ModelDb holds; true for the copies that live in a run.</summary>
    public bool IsMutable { get; private set; }

    /// <summary>The canonical instance this one was copied from (itself when canonical).</summary>
    public AbstractModel CanonicalInstance => _canonical ?? this;

    private AbstractModel? _canonical;

    public bool IsCanonical => !IsMutable;

    public void AssertMutable()
    {
        if (!IsMutable) throw new InvalidOperationException($"{Id} is canonical and cannot be changed.");
    }

    private DynamicVarSet? _dynamicVars;

    /// <summary>This instance's vars, built once from CanonicalVars and copied with the model.</summary>
    public DynamicVarSet DynamicVars => _dynamicVars ??= new DynamicVarSet(this, CanonicalVars);

    protected virtual IEnumerable<DynamicVar> CanonicalVars => [];

    /// <summary>A new mutable instance of this model's type, built by its constructor (fresh state, as from the canonical).</summary>
    protected internal AbstractModel CreateMutable()
    {
        var copy = (AbstractModel)Activator.CreateInstance(GetType(), nonPublic: true)!;
        copy.IsMutable = true;
        copy._canonical = CanonicalInstance;
        copy.Id = Id;
        return copy;
    }

    /// <summary>A copy of this instance with its current state: fields are copied, vars deep-copied, and the copy is mutable.</summary>
    protected internal AbstractModel CopyModel()
    {
        var copy = (AbstractModel)MemberwiseClone();
        copy.IsMutable = true;
        copy._canonical = CanonicalInstance;
        copy._dynamicVars = _dynamicVars?.CopyFor(copy);
        copy.AfterCopied(this);
        return copy;
    }

    /// <summary>Lets each model kind copy its own collections after a copy.</summary>
    protected virtual void AfterCopied(AbstractModel original) { }

    internal static string CategoryOf(Type type)
    {
        for (var t = type; t != null; t = t.BaseType)
        {
            switch (t.Name)
            {
                case nameof(CardModel): return "CARD";
                case nameof(PowerModel): return "POWER";
                case nameof(RelicModel): return "RELIC";
                case nameof(PotionModel): return "POTION";
                case nameof(EventModel): return "EVENT";
                case nameof(MonsterModel): return "MONSTER";
                case nameof(EncounterModel): return "ENCOUNTER";
                case nameof(CharacterModel): return "CHARACTER";
                case nameof(CardPoolModel): return "CARD_POOL";
                case nameof(RelicPoolModel): return "RELIC_POOL";
                case nameof(PotionPoolModel): return "POTION_POOL";
                case nameof(ActModel): return "ACT";
            }
        }
        return "MODEL";
    }

    public override string ToString() => GetType().Name;

    // ---- Listener hooks: the host calls each on every listening model at its moment (see Hooks.Hook). ----

    public virtual Task BeforeCombatStartLate() => Task.CompletedTask;
    public virtual Task AfterRoomEntered(AbstractRoom room) => Task.CompletedTask;
    public virtual Task BeforeSideTurnStart(PlayerChoiceContext choiceContext, CombatSide side, IReadOnlyList<Creature> participants, ICombatState combatState) => Task.CompletedTask;
    public virtual Task AfterSideTurnStart(CombatSide side, IReadOnlyList<Creature> participants, ICombatState combatState) => Task.CompletedTask;
    public virtual decimal ModifyMaxEnergy(Player player, decimal amount) => amount;
    public virtual Task BeforeHandDraw(Player player, PlayerChoiceContext choiceContext, ICombatState combatState) => Task.CompletedTask;
    public virtual Task AfterCardDrawn(PlayerChoiceContext choiceContext, CardModel card, bool fromHandDraw) => Task.CompletedTask;
    public virtual Task AfterPlayerTurnStart(PlayerChoiceContext choiceContext, Player player) => Task.CompletedTask;
    public virtual Task AfterPlayerTurnStartLate(PlayerChoiceContext choiceContext, Player player) => Task.CompletedTask;
    public virtual bool ShouldPlay(CardModel card, AutoPlayType autoPlayType) => true;
    public virtual bool TryModifyEnergyCostInCombat(CardModel card, decimal originalCost, out decimal modifiedCost)
    {
        modifiedCost = originalCost;
        return false;
    }
    public virtual Task BeforeCardPlayed(CardPlay cardPlay) => Task.CompletedTask;
    public virtual Task AfterCardPlayed(PlayerChoiceContext context, CardPlay cardPlay) => Task.CompletedTask;
    public virtual Task AfterAutoPostPlayPhaseEntered(PlayerChoiceContext choiceContext, Player player) => Task.CompletedTask;
    public virtual Task AfterCardEnteredCombat(CardModel card) => Task.CompletedTask;
    public virtual Task AfterCardChangedPiles(CardModel card, PileType oldPileType, AbstractModel? source) => Task.CompletedTask;
    public virtual Task AfterCardExhausted(PlayerChoiceContext choiceContext, CardModel card, bool causedByEthereal) => Task.CompletedTask;
    public virtual Task AfterPowerAmountChanged(PlayerChoiceContext choiceContext, PowerModel power, decimal amount, Creature? applier, CardModel? cardSource) => Task.CompletedTask;
    public virtual decimal ModifyDamageAdditive(Creature? target, decimal amount, ValueProp props, Creature? dealer, CardModel? cardSource, CardPlay? cardPlay) => 0m;
    public virtual decimal ModifyDamageMultiplicative(Creature? target, decimal amount, ValueProp props, Creature? dealer, CardModel? cardSource, CardPlay? cardPlay) => 1m;
    public virtual Task BeforeDamageReceived(PlayerChoiceContext choiceContext, Creature target, decimal amount, ValueProp props, Creature? dealer, CardModel? cardSource) => Task.CompletedTask;
    public virtual decimal ModifyHpLostAfterOsty(Creature target, decimal amount, ValueProp props, Creature? dealer, CardModel? cardSource) => amount;
    public virtual Task AfterDamageReceived(PlayerChoiceContext choiceContext, Creature target, DamageResult result, ValueProp props, Creature? dealer, CardModel? cardSource) => Task.CompletedTask;
    public virtual Task AfterDamageGiven(PlayerChoiceContext choiceContext, Creature? dealer, DamageResult result, ValueProp props, Creature? target, CardModel? cardSource) => Task.CompletedTask;
    public virtual Task AfterAttack(PlayerChoiceContext choiceContext, AttackCommand command) => Task.CompletedTask;
    public virtual bool ShouldDieLate(Creature creature) => true;
    public virtual Task AfterPreventingDeath(Creature creature) => Task.CompletedTask;
    public virtual Task AfterDeath(PlayerChoiceContext choiceContext, Creature target, bool wasRemovalPrevented, float deathAnimLength) => Task.CompletedTask;
    public virtual Task BeforeSideTurnEnd(PlayerChoiceContext choiceContext, CombatSide side, IEnumerable<Creature> participants) => Task.CompletedTask;
    public virtual Task AfterSideTurnEnd(PlayerChoiceContext choiceContext, CombatSide side, IEnumerable<Creature> participants) => Task.CompletedTask;
    public virtual bool ShouldTakeExtraTurn(Player player) => false;
    public virtual Task AfterTakingExtraTurn(Player player) => Task.CompletedTask;
    public virtual Task AfterCombatVictory(CombatRoom room) => Task.CompletedTask;
    public virtual Task AfterCombatEnd(CombatRoom room) => Task.CompletedTask;
    public virtual bool TryModifyRewards(Player player, List<Reward> rewards, AbstractRoom? room) => false;
    public virtual bool TryModifyCardRewardOptionsLate(Player player, List<CardCreationResult> cardRewards, CardCreationOptions options) => false;
    public virtual bool TryModifyCardBeingAddedToDeck(CardModel card, out CardModel? newCard)
    {
        newCard = null;
        return false;
    }
    public virtual void ModifyMerchantCardCreationResults(Player player, List<CardCreationResult> cards) { }
    public virtual bool TryModifyRestSiteOptions(Player player, ICollection<RestSiteOption> options) => false;
    public virtual decimal ModifyRestSiteHealAmount(Creature target, decimal amount) => amount;
    public virtual Task AfterRestSiteHeal(Player player, bool isFullHeal) => Task.CompletedTask;
    public virtual bool TryModifyRestSiteHealRewards(Player player, List<Reward> rewards, bool isMimicked) => false;
}
