// Stand-in for the host game: the attack builder (damage, attacker, targets, hits) and its execution hit by hit.
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Hooks;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.ValueProps;

namespace MegaCrit.Sts2.Core.Commands.Builders;

/// <summary>One hit of an attack, as the per-hit handlers see it; a handler may change Damage before the hit.</summary>
public class AttackHit(AttackCommand command, int index, decimal damage)
{
    public AttackCommand Command { get; } = command;
    public int Index { get; } = index;
    public decimal Damage { get; set; } = damage;
    public IReadOnlyList<DamageResult> Results { get; internal set; } = [];
}

public class AttackCommand
{
    private readonly decimal _amount;
    private readonly CalculatedDamageVar? _calculated;
    private Creature? _singleTarget;
    private CombatState? _allOpponentsOf;
    private CombatState? _randomOpponentsOf;
    private Func<Task>? _beforeDamage;
    private bool _unpowered;
    private readonly List<IReadOnlyList<DamageResult>> _results = [];

    internal AttackCommand(decimal amount, CalculatedDamageVar? calculated)
    {
        _amount = amount;
        _calculated = calculated;
    }

    public Creature? Attacker { get; private set; }
    public CardModel? Card { get; private set; }
    public CardPlay? CardPlay { get; private set; }
    public MonsterModel? Monster { get; private set; }
    public int HitCount { get; private set; } = 1;
    /// <summary>Every hit's results, one per target hit.</summary>
    public IEnumerable<IEnumerable<DamageResult>> Results => _results;

    /// <summary>Handlers a framework adds, run before and after each hit.</summary>
    public static List<Func<AttackHit, Task>> BeforeHitHandlers { get; } = [];
    public static List<Func<AttackHit, Task>> AfterHitHandlers { get; } = [];

    public AttackCommand FromCard(CardModel card, CardPlay? cardPlay = null)
    {
        Card = card;
        CardPlay = cardPlay;
        Attacker = card.Owner?.Creature;
        return this;
    }

    public AttackCommand FromMonster(MonsterModel monster)
    {
        Monster = monster;
        Attacker = monster.Creature;
        return this;
    }

    public AttackCommand Targeting(Creature target)
    {
        _singleTarget = target;
        return this;
    }

    public AttackCommand TargetingAllOpponents(CombatState combatState)
    {
        _allOpponentsOf = combatState;
        return this;
    }

    public AttackCommand TargetingRandomOpponents(CombatState combatState, bool allowRepeats = true)
    {
        _randomOpponentsOf = combatState;
        return this;
    }

    public AttackCommand WithHitCount(int hitCount)
    {
        HitCount = hitCount;
        return this;
    }

    // Hit and attacker effects are shown only; nothing is drawn or played here.
    public AttackCommand WithHitFx(string? vfx = null, string? sfx = null, string? hitSoundPath = null) => this;

    public AttackCommand WithAttackerFx(string? vfx = null, string? sfx = null) => this;

    public AttackCommand BeforeDamage(Func<Task> beforeDamage)
    {
        _beforeDamage = beforeDamage;
        return this;
    }

    public AttackCommand Unpowered()
    {
        _unpowered = true;
        return this;
    }

    private decimal BaseDamage(Creature target) => _calculated?.Calculate(target) ?? _amount;

    private IReadOnlyList<Creature> Opponents(CombatState combat) =>
        (Attacker?.Side == CombatSide.Enemy
            ? combat.Players.Select(p => p.Creature)
            : combat.HittableEnemies).Where(c => c.IsAlive).ToList();

    /// <summary>Deals every hit: per hit the before-hit handlers, BeforeDamage, the damage to each target, the after-hit handlers; then AfterAttack.</summary>
    public async Task<AttackCommand> Execute(PlayerChoiceContext? choiceContext = null)
    {
        choiceContext ??= new ThrowingPlayerChoiceContext();
        var props = _unpowered ? ValueProp.Unpowered : (_calculated?.Props ?? ValueProp.Move);
        var combat = Attacker?.CombatState ?? _singleTarget?.CombatState ?? _allOpponentsOf ?? _randomOpponentsOf;
        for (var i = 0; i < HitCount; i++)
        {
            if (Attacker is { IsAlive: false }) break;
            List<Creature> targets = _singleTarget != null ? [_singleTarget]
                : _allOpponentsOf != null ? [.. Opponents(_allOpponentsOf)]
                : _randomOpponentsOf != null && Opponents(_randomOpponentsOf) is { Count: > 0 } opponents
                    ? [_randomOpponentsOf.RunState.Rng.CombatTargets.NextItem(opponents)]
                    // A monster's attack aimed at no one in particular hits its opponents (the players).
                    : Monster != null && combat != null ? [.. Opponents(combat)]
                    : [];
            targets = targets.Where(t => t.IsAlive).ToList();
            if (targets.Count == 0) break;
            var firstBase = BaseDamage(targets[0]);
            var hit = new AttackHit(this, i, firstBase);
            foreach (var handler in BeforeHitHandlers) await handler(hit);
            if (_beforeDamage != null) await _beforeDamage();
            var hitResults = new List<DamageResult>();
            foreach (var target in targets)
            {
                var amount = BaseDamage(target) + (hit.Damage - firstBase);
                hitResults.Add(await CreatureCmd.DealDamage(choiceContext, target, amount, props, Attacker, Card, CardPlay));
            }
            _results.Add(hitResults);
            hit.Results = hitResults;
            foreach (var handler in AfterHitHandlers) await handler(hit);
        }
        if (combat != null) await Hook.Each(combat, l => l.AfterAttack(choiceContext, this));
        return this;
    }
}
