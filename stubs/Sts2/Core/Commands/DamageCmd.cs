// Stand-in for the host game: the start of an attack, and the damage kinds cards use.
using MegaCrit.Sts2.Core.Commands.Builders;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.ValueProps;

namespace MegaCrit.Sts2.Core.Commands;

public static class DamageCmd
{
    public static AttackCommand Attack(decimal damage) => new(damage, null);

    /// <summary>An attack whose damage is the var's value for each target.</summary>
    public static AttackCommand Attack(CalculatedDamageVar damage) => new(0m, damage);
}

public static class DamageProps
{
    /// <summary>A card's attack: a move that powers modify.</summary>
    public static ValueProp card => ValueProp.Move;

    public static ValueProp attack => ValueProp.Move;

    public static ValueProp unpowered => ValueProp.Unpowered;
}
