// Stand-in for the host game: the built-in powers the mods name. Plain, with their usual effect only where a mod reads it.
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Commands.Builders;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.ValueProps;

namespace MegaCrit.Sts2.Core.Models.Powers;

public abstract class PlainPower(PowerType type, PowerStackType stackType = PowerStackType.Counter) : PowerModel
{
    public override PowerType Type { get; } = type;
    public override PowerStackType StackType { get; } = stackType;
}

/// <summary>
/// A debuff that loses one stack at the end of its owner's turn; one applied while that turn is ending (after
/// BeforeSideTurnEnd, e.g. by a card's end-of-turn effect) first lasts until the end of the owner's next turn.
/// </summary>
public abstract class TurnDebuffPower() : PlainPower(PowerType.Debuff)
{
    private bool _presentAtTurnEnd;

    public override Task BeforeSideTurnEnd(PlayerChoiceContext choiceContext, CombatSide side, IEnumerable<Creature> participants)
    {
        if (side == Owner.Side) _presentAtTurnEnd = true;
        return Task.CompletedTask;
    }

    public override async Task AfterSideTurnEnd(PlayerChoiceContext choiceContext, CombatSide side, IEnumerable<Creature> participants)
    {
        if (side != Owner.Side || !_presentAtTurnEnd) return;
        _presentAtTurnEnd = false;
        await PowerCmd.Decrement(this);
    }
}

/// <summary>Adds its amount to the owner's powered attacks.</summary>
public class StrengthPower() : PlainPower(PowerType.Buff)
{
    public override bool AllowsNegative => true;

    public override decimal ModifyDamageAdditive(Creature? target, decimal amount, ValueProp props, Creature? dealer,
        CardModel? cardSource, CardPlay? cardPlay) => dealer == Owner && props.IsPoweredAttack() ? Amount : 0m;
}

public class DexterityPower() : PlainPower(PowerType.Buff)
{
    public override bool AllowsNegative => true;
}

/// <summary>Adds its amount to the owner's next powered attack (an attack card, or a monster's move), then is used up.</summary>
public class VigorPower() : PlainPower(PowerType.Buff)
{
    public override decimal ModifyDamageAdditive(Creature? target, decimal amount, ValueProp props, Creature? dealer,
        CardModel? cardSource, CardPlay? cardPlay) =>
        dealer == Owner && (cardSource?.Type == CardType.Attack || cardSource == null && Owner.Monster != null)
        && props.IsPoweredAttack() ? Amount : 0m;

    public override async Task AfterCardPlayed(PlayerChoiceContext context, CardPlay cardPlay)
    {
        if (cardPlay.Card.Type == CardType.Attack && cardPlay.Card.Owner?.Creature == Owner) await PowerCmd.Remove(this);
    }

    public override async Task AfterAttack(PlayerChoiceContext choiceContext, AttackCommand command)
    {
        if (command.Attacker == Owner && command.Card == null && Owner.Monster != null) await PowerCmd.Remove(this);
    }
}

/// <summary>The owner's powered attacks deal 25% less.</summary>
public class WeakPower : TurnDebuffPower
{
    public override decimal ModifyDamageMultiplicative(Creature? target, decimal amount, ValueProp props, Creature? dealer,
        CardModel? cardSource, CardPlay? cardPlay) => dealer == Owner && props.IsPoweredAttack() ? 0.75m : 1m;
}

/// <summary>The owner takes 50% more from powered attacks.</summary>
public class VulnerablePower : TurnDebuffPower
{
    public override decimal ModifyDamageMultiplicative(Creature? target, decimal amount, ValueProp props, Creature? dealer,
        CardModel? cardSource, CardPlay? cardPlay) => target == Owner && props.IsPoweredAttack() ? 1.5m : 1m;
}

public class FrailPower : TurnDebuffPower;

/// <summary>At the start of its owner's turn the owner loses HP equal to the amount, then one stack goes.</summary>
public class PoisonPower() : PlainPower(PowerType.Debuff)
{
    public override async Task AfterSideTurnStart(CombatSide side, IReadOnlyList<Creature> participants, ICombatState combatState)
    {
        if (side != Owner.Side || !Owner.IsAlive) return;
        await CreatureCmd.Damage(new ThrowingPlayerChoiceContext(), Owner, Amount, ValueProp.Unblockable | ValueProp.Unpowered, null);
        await PowerCmd.Decrement(this);
    }
}

/// <summary>The owner loses at most 1 HP per hit; one stack goes at the start of its owner's next turn.</summary>
public class IntangiblePower() : PlainPower(PowerType.Buff)
{
    public override decimal ModifyHpLostAfterOsty(Creature target, decimal amount, ValueProp props, Creature? dealer,
        CardModel? cardSource) => target == Owner ? Math.Min(amount, 1m) : amount;

    public override async Task BeforeSideTurnStart(PlayerChoiceContext choiceContext, CombatSide side,
        IReadOnlyList<Creature> participants, ICombatState combatState)
    {
        if (side == Owner.Side) await PowerCmd.Decrement(this);
    }
}

/// <summary>A minion's death does not count as a kill.</summary>
public class MinionPower() : PlainPower(PowerType.None, PowerStackType.Single)
{
    public override bool ShouldOwnerDeathTriggerFatal() => false;
}

/// <summary>Strength (or, when not positive, a Strength loss) until the end of the owner's turn.</summary>
public class TemporaryStrengthPower() : PlainPower(PowerType.Buff)
{
    public virtual AbstractModel OriginModel => this;

    protected virtual bool IsPositive => true;

    private int Sign => IsPositive ? 1 : -1;

    public override async Task AfterPowerAmountChanged(PlayerChoiceContext choiceContext, PowerModel power, decimal amount,
        Creature? applier, CardModel? cardSource)
    {
        if (power == this) await PowerCmd.Apply<StrengthPower>(choiceContext, Owner, Sign * amount, applier, cardSource);
    }

    public override async Task AfterSideTurnEnd(PlayerChoiceContext choiceContext, CombatSide side, IEnumerable<Creature> participants)
    {
        if (side != Owner.Side) return;
        await PowerCmd.Apply<StrengthPower>(choiceContext, Owner, -Sign * Amount, Owner, null);
        await PowerCmd.Remove(this);
    }
}

public class HardToKillPower() : PlainPower(PowerType.Buff);
public class ShrinkPower() : PlainPower(PowerType.Debuff);
public class DebilitatePower() : PlainPower(PowerType.Debuff);
public class TaintedPower() : PlainPower(PowerType.Debuff);
public class InterceptPower() : PlainPower(PowerType.Buff);
public class CoveredPower() : PlainPower(PowerType.Buff);
public class RingingPower() : PlainPower(PowerType.Debuff);
public class RitualPower() : PlainPower(PowerType.Buff);
public class ArtifactPower() : PlainPower(PowerType.Buff);
public class HardenedShellPower() : PlainPower(PowerType.Buff);
public class SkittishPower() : PlainPower(PowerType.Buff);
public class SlowPower() : PlainPower(PowerType.Debuff);
public class DoomPower() : PlainPower(PowerType.Debuff);
public class SlipperyPower() : PlainPower(PowerType.Buff);
