// Stand-in for the host game: monster intents (what a monster shows it will do next), with their labels and damage.
using Godot;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Hooks;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.ValueProps;

namespace MegaCrit.Sts2.Core.MonsterMoves.Intents;

public abstract class AbstractIntent
{
    protected virtual string IntentPrefix => GetType().Name.Replace("Intent", "").ToUpperInvariant();

    public string Prefix => IntentPrefix;

    public virtual LocString GetIntentLabel(IEnumerable<Creature> targets, Creature owner) => new("intents", IntentPrefix);

    /// <summary>
    /// Every intent gives a null texture in this stub, unlike the game, which shows an icon for
    /// each intent above the monster.
    /// </summary>
    public virtual Texture2D? GetTexture(IEnumerable<Creature> targets, Creature owner) => null;

    public virtual string GetAnimation(IEnumerable<Creature> targets, Creature owner) => IntentPrefix.ToLowerInvariant();

    public override string ToString() => IntentPrefix;
}

public class AttackIntent : AbstractIntent
{
    /// <summary>The base damage of one hit.</summary>
    public Func<decimal>? DamageCalc { get; set; }

    public virtual int Repeats => 1;

    protected override string IntentPrefix => "ATTACK";

    /// <summary>One hit's damage against the first target, after the damage modifiers.</summary>
    public decimal GetSingleDamage(IEnumerable<Creature> targets, Creature owner)
    {
        var baseDamage = DamageCalc?.Invoke() ?? 0m;
        var target = targets.FirstOrDefault();
        return owner.CombatState == null
            ? baseDamage
            : Math.Max(0, Math.Floor(Hook.ModifyDamage(owner.CombatState, target, baseDamage, ValueProp.Move, owner, null, null)));
    }

    public virtual int GetTotalDamage(IEnumerable<Creature> targets, Creature owner) =>
        (int)GetSingleDamage(targets, owner) * Repeats;

    public override LocString GetIntentLabel(IEnumerable<Creature> targets, Creature owner)
    {
        var label = new LocString("intents", Repeats > 1 ? "FORMAT_DAMAGE_MULTI" : "FORMAT_DAMAGE_SINGLE");
        label.Add("Damage", (int)GetSingleDamage(targets, owner));
        if (Repeats > 1) label.Add("Repeat", Repeats);
        return label;
    }
}

public class SingleAttackIntent : AttackIntent
{
    public SingleAttackIntent(int damage) => DamageCalc = () => damage;
}

public class MultiAttackIntent : AttackIntent
{
    private readonly int _repeats;

    public MultiAttackIntent(int damage, int repeats)
    {
        _repeats = repeats;
        DamageCalc = () => damage;
    }

    public override int Repeats => _repeats;
}

public class DebuffIntent(bool isStrongDebuff = false) : AbstractIntent
{
    public bool IsStrongDebuff { get; } = isStrongDebuff;

    protected override string IntentPrefix => IsStrongDebuff ? "STRONG_DEBUFF" : "DEBUFF";
}

public class StatusIntent(int cardCount) : AbstractIntent
{
    public int CardCount { get; } = cardCount;

    protected override string IntentPrefix => "STATUS";
}

public class SummonIntent : AbstractIntent;

public class EscapeIntent : AbstractIntent;
