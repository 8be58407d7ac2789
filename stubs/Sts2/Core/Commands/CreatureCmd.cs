// Stand-in for the host game: creature commands (damage, heal, HP, block, death, animation triggers, adding monsters).
using System.Runtime.CompilerServices;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Hooks;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.ValueProps;

namespace MegaCrit.Sts2.Core.Commands;

public static class CreatureCmd
{
    /// <summary>Raised for each animation trigger (nothing is animated here; listeners such as state machines follow it).</summary>
    public static event Action<Creature, string>? AnimationTriggered;

    public static Task TriggerAnim(Creature creature, string trigger, float delay)
    {
        AnimationTriggered?.Invoke(creature, trigger);
        return Task.CompletedTask;
    }

    public static Task<IEnumerable<DamageResult>> Damage(PlayerChoiceContext choiceContext, Creature target, DamageVar damage,
        CardModel? cardSource) =>
        Damage(choiceContext, target, damage.BaseValue, damage.Props, cardSource?.Owner?.Creature, cardSource);

    public static Task<IEnumerable<DamageResult>> Damage(PlayerChoiceContext choiceContext, Creature target, DamageVar damage,
        Creature? dealer, CardModel? cardSource) =>
        Damage(choiceContext, target, damage.BaseValue, damage.Props, dealer, cardSource);

    /// <summary>Damage from a card (its owner deals it), or from nothing when the card is null.</summary>
    public static Task<IEnumerable<DamageResult>> Damage(PlayerChoiceContext choiceContext, Creature target, decimal amount,
        ValueProp props, CardModel? cardSource) =>
        Damage(choiceContext, target, amount, props, cardSource?.Owner?.Creature, cardSource);

    public static async Task<IEnumerable<DamageResult>> Damage(PlayerChoiceContext choiceContext, Creature target,
        decimal amount, ValueProp props, Creature? dealer, CardModel? cardSource = null, CardPlay? cardPlay = null) =>
        [await DealDamage(choiceContext, target, amount, props, dealer, cardSource, cardPlay)];

    public static async Task<IEnumerable<DamageResult>> Damage(PlayerChoiceContext choiceContext, IEnumerable<Creature> targets,
        decimal amount, ValueProp props, Creature? dealer, CardModel? cardSource = null, CardPlay? cardPlay = null)
    {
        var results = new List<DamageResult>();
        foreach (var target in targets.ToList())
            results.Add(await DealDamage(choiceContext, target, amount, props, dealer, cardSource, cardPlay));
        return results;
    }

    /// <summary>
    /// One hit: powered damage passes every listener's modifiers; block absorbs unless unblockable; the HP lost
    /// passes ModifyHpLostAfterOsty; then the received/given hooks, and death at 0 HP.
    /// </summary>
    internal static async Task<DamageResult> DealDamage(PlayerChoiceContext choiceContext, Creature target, decimal amount,
        ValueProp props, Creature? dealer, CardModel? cardSource, CardPlay? cardPlay)
    {
        var result = new DamageResult(target);
        if (!target.IsAlive) return result;
        var combat = target.CombatState;
        if (props.IsPoweredAttack() && combat != null)
            amount = Hook.ModifyDamage(combat, target, amount, props, dealer, cardSource, cardPlay);
        var damage = Math.Max(0, (int)Math.Floor(amount));
        var listeners = Hook.ListenersOf(target);
        await Hook.Each(listeners, l => l.BeforeDamageReceived(choiceContext, target, damage, props, dealer, cardSource));
        var blocked = props.HasFlag(ValueProp.Unblockable) ? 0 : Math.Min(target.Block, damage);
        target.Block -= blocked;
        result.TotalDamage = damage;
        result.BlockedDamage = blocked;
        result.UnblockedDamage = damage - blocked;
        var hpLoss = Math.Max(0, (int)Hook.ModifyHpLost(target, result.UnblockedDamage, props, dealer, cardSource));
        hpLoss = Math.Min(hpLoss, target.CurrentHp);
        target.CurrentHp -= hpLoss;
        result.HpLost = hpLoss;
        await Hook.Each(listeners, l => l.AfterDamageReceived(choiceContext, target, result, props, dealer, cardSource));
        if (dealer != null)
            await Hook.Each(listeners, l => l.AfterDamageGiven(choiceContext, dealer, result, props, target, cardSource));
        if (target.CurrentHp <= 0 && !target.IsDead)
        {
            await Die(target, choiceContext);
            result.WasTargetKilled = target.IsDead;
        }
        return result;
    }

    /// <summary>A creature at 0 HP dies unless a listener's ShouldDieLate says no (then AfterPreventingDeath).</summary>
    internal static async Task Die(Creature creature, PlayerChoiceContext? choiceContext = null)
    {
        if (creature.IsDead) return;
        choiceContext ??= new ThrowingPlayerChoiceContext();
        var listeners = Hook.ListenersOf(creature);
        foreach (var listener in listeners)
        {
            if (listener.ShouldDieLate(creature)) continue;
            await listener.AfterPreventingDeath(creature);
            return;
        }
        creature.IsDead = true;
        creature.CurrentHp = 0;
        await Hook.Each(listeners, l => l.AfterDeath(choiceContext, creature, false, 0f));
        if (creature.CombatState != null) await CombatManager.Instance.AfterCreatureLeft(creature);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static Task Heal(Creature creature, decimal amount, bool silent = false)
    {
        if (creature.IsDead || amount <= 0) return Task.CompletedTask;
        creature.CurrentHp = Math.Min(creature.MaxHp, creature.CurrentHp + (int)amount);
        return Task.CompletedTask;
    }

    /// <summary>Sets current HP (within 0..max HP); at 0 in a fight the creature dies.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static async Task SetCurrentHp(Creature creature, decimal amount)
    {
        creature.CurrentHp = Math.Clamp((int)amount, 0, creature.MaxHp);
        if (creature.CurrentHp == 0 && creature.CombatState != null) await Die(creature);
    }

    public static Task GainMaxHp(Creature creature, decimal amount)
    {
        creature.MaxHp += (int)amount;
        creature.CurrentHp = Math.Max(0, creature.CurrentHp + (int)amount);
        return Task.CompletedTask;
    }

    public static Task SetMaxHp(Creature creature, decimal amount)
    {
        creature.MaxHp = Math.Max(1, (int)amount);
        creature.CurrentHp = Math.Min(creature.CurrentHp, creature.MaxHp);
        return Task.CompletedTask;
    }

    public static async Task LoseMaxHp(PlayerChoiceContext choiceContext, Creature creature, decimal amount)
    {
        creature.MaxHp = Math.Max(1, creature.MaxHp - (int)amount);
        if (creature.CurrentHp > creature.MaxHp) await SetCurrentHp(creature, creature.MaxHp);
    }

    public static Task GainBlock(Creature creature, BlockVar block, CardPlay? cardPlay, bool fast = false) =>
        GainBlock(creature, block.BaseValue, block.Props, cardPlay, fast);

    public static Task GainBlock(Creature creature, decimal amount, ValueProp props, CardPlay? cardPlay, bool fast = false)
    {
        if (amount > 0 && creature.IsAlive) creature.Block += (int)amount;
        return Task.CompletedTask;
    }

    public static Task LoseBlock(PlayerChoiceContext choiceContext, Creature creature, decimal amount, CardModel? cardSource = null)
    {
        creature.Block = Math.Max(0, creature.Block - (int)amount);
        return Task.CompletedTask;
    }

    public static Task Kill(Creature creature) => creature.IsDead ? Task.CompletedTask : ForceKill(creature);

    private static async Task ForceKill(Creature creature)
    {
        creature.CurrentHp = 0;
        creature.IsDead = true;
        await Hook.Each(Hook.ListenersOf(creature), l => l.AfterDeath(new ThrowingPlayerChoiceContext(), creature, false, 0f));
        if (creature.CombatState != null) await CombatManager.Instance.AfterCreatureLeft(creature);
    }

    /// <summary>The creature leaves the fight without dying.</summary>
    public static async Task Escape(Creature creature, bool silent = false)
    {
        creature.HasEscaped = true;
        if (creature.CombatState != null) await CombatManager.Instance.AfterCreatureLeft(creature);
    }

    /// <summary>Stuns a monster: its next move is skipped.</summary>
    public static Task Stun(Creature creature)
    {
        creature.IsStunned = true;
        return Task.CompletedTask;
    }

    /// <summary>Adds a monster to a fight on a side.</summary>
    public static Task<Creature> Add(MonsterModel monster, CombatState combatState, CombatSide side) =>
        CombatManager.Instance.AddMonster(combatState, monster, side);
}
