// Stand-in for the host game: the numeric variables of models (damage, block, cards, ...), kept per model instance.
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.ValueProps;

namespace MegaCrit.Sts2.Core.Localization.DynamicVars;

public class DynamicVar(string name, decimal baseValue)
{
    public string Name { get; } = name;

    public decimal BaseValue { get; set; } = baseValue;

    public int IntValue => (int)BaseValue;

    /// <summary>The model whose var set holds this var.</summary>
    public AbstractModel? Owner { get; internal set; }

    public void UpgradeValueBy(decimal amount) => BaseValue += amount;

    /// <summary>The value shown for a target (a plain var shows its base value).</summary>
    public virtual decimal PreviewValue(Creature? target) => BaseValue;

    public virtual DynamicVar Clone() => (DynamicVar)MemberwiseClone();

    public override string ToString() => $"{Name}={BaseValue}";
}

public class DamageVar(decimal baseValue, ValueProp props) : DynamicVar("Damage", baseValue)
{
    public ValueProp Props { get; } = props;
}

public class BlockVar(decimal baseValue, ValueProp props) : DynamicVar("Block", baseValue)
{
    public ValueProp Props { get; } = props;
}

public class CardsVar(int baseValue) : DynamicVar("Cards", baseValue);

public class EnergyVar(int baseValue) : DynamicVar("Energy", baseValue);

public class HealVar(decimal baseValue) : DynamicVar("Heal", baseValue);

public class GoldVar(int baseValue) : DynamicVar("Gold", baseValue);

public class IntVar(string name, int baseValue) : DynamicVar(name, baseValue);

public class SummonVar(decimal baseValue) : DynamicVar("Summon", baseValue);

public class RepeatVar(int baseValue) : DynamicVar("Repeat", baseValue);

public class CalculationBaseVar(decimal baseValue) : DynamicVar("CalculationBase", baseValue);

public class CalculationExtraVar(decimal baseValue) : DynamicVar("CalculationExtra", baseValue);

public class ExtraDamageVar(decimal baseValue) : DynamicVar("ExtraDamage", baseValue);

/// <summary>Named after the power type: new PowerVar&lt;WeakPower&gt;(2) is the var "WeakPower".</summary>
public class PowerVar<T>(decimal baseValue) : DynamicVar(typeof(T).Name, baseValue) where T : PowerModel;

/// <summary>A computed value: CalculationBase + extra × multiplier(card, target).</summary>
public class CalculatedVar(string name) : DynamicVar(name, 0m)
{
    private Func<CardModel, Creature?, decimal>? _multiplier;

    public CalculatedVar WithMultiplier(Func<CardModel, Creature?, decimal> multiplier)
    {
        _multiplier = multiplier;
        return this;
    }

    protected virtual string ExtraVarName => "CalculationExtra";

    public decimal Calculate(Creature? target)
    {
        var vars = Owner?.DynamicVars;
        var baseValue = vars != null && vars.TryGetValue("CalculationBase", out var b) ? b.BaseValue : 0m;
        var extra = vars != null && vars.TryGetValue(ExtraVarName, out var e) ? e.BaseValue
            : vars != null && vars.TryGetValue("CalculationExtra", out var ce) ? ce.BaseValue : 1m;
        var multiplier = _multiplier != null && Owner is CardModel card ? _multiplier(card, target) : 0m;
        return baseValue + extra * multiplier;
    }

    public override decimal PreviewValue(Creature? target) => Calculate(target);
}

public class CalculatedDamageVar(ValueProp props) : CalculatedVar("CalculatedDamage")
{
    public ValueProp Props { get; } = props;

    protected override string ExtraVarName => "ExtraDamage";

    public new CalculatedDamageVar WithMultiplier(Func<CardModel, Creature?, decimal> multiplier)
    {
        base.WithMultiplier(multiplier);
        return this;
    }
}

public class CalculatedBlockVar(ValueProp props) : CalculatedVar("CalculatedBlock")
{
    public ValueProp Props { get; } = props;

    public new CalculatedBlockVar WithMultiplier(Func<CardModel, Creature?, decimal> multiplier)
    {
        base.WithMultiplier(multiplier);
        return this;
    }
}

/// <summary>A model's vars by name, with typed shortcuts to the usual ones.</summary>
public class DynamicVarSet
{
    private readonly Dictionary<string, DynamicVar> _vars = new();

    public DynamicVarSet(AbstractModel owner, IEnumerable<DynamicVar> vars)
    {
        foreach (var v in vars)
        {
            v.Owner = owner;
            _vars[v.Name] = v;
        }
    }

    private DynamicVarSet() { }

    internal DynamicVarSet CopyFor(AbstractModel owner)
    {
        var copy = new DynamicVarSet();
        foreach (var (name, v) in _vars)
        {
            var c = v.Clone();
            c.Owner = owner;
            copy._vars[name] = c;
        }
        return copy;
    }

    public DynamicVar this[string key] =>
        _vars.TryGetValue(key, out var v) ? v : throw new KeyNotFoundException($"No dynamic var '{key}'.");

    public bool TryGetValue(string key, out DynamicVar value) => _vars.TryGetValue(key, out value!);

    public bool ContainsKey(string key) => _vars.ContainsKey(key);

    public IEnumerable<DynamicVar> All => _vars.Values;

    private T Get<T>(string key) where T : DynamicVar => (T)this[key];

    public DamageVar Damage => Get<DamageVar>("Damage");
    public BlockVar Block => Get<BlockVar>("Block");
    public CardsVar Cards => Get<CardsVar>("Cards");
    public EnergyVar Energy => Get<EnergyVar>("Energy");
    public HealVar Heal => Get<HealVar>("Heal");
    public GoldVar Gold => Get<GoldVar>("Gold");
    public CalculationBaseVar CalculationBase => Get<CalculationBaseVar>("CalculationBase");
    public CalculatedDamageVar CalculatedDamage => Get<CalculatedDamageVar>("CalculatedDamage");
    public ExtraDamageVar ExtraDamage => Get<ExtraDamageVar>("ExtraDamage");
    public SummonVar Summon => Get<SummonVar>("Summon");
    public RepeatVar Repeat => Get<RepeatVar>("Repeat");
}
