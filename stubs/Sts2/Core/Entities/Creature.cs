// Stand-in for the host game: a creature in combat (player or monster): HP, block, side and powers.
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rooms;

namespace MegaCrit.Sts2.Core.Entities.Creatures;

public class Creature
{
    internal Creature(Player? player, MonsterModel? monster, int maxHp, CombatSide side)
    {
        Player = player;
        Monster = monster;
        MaxHp = maxHp;
        CurrentHp = maxHp;
        Side = side;
    }

    public Player? Player { get; }
    public MonsterModel? Monster { get; }

    public string Name => Monster?.GetType().Name ?? Player?.Character.GetType().Name ?? "creature";

    public int CurrentHp { get; internal set; }
    public int MaxHp { get; internal set; }
    public int Block { get; internal set; }
    public CombatSide Side { get; internal set; }

    public CombatState? CombatState { get; internal set; }

    internal readonly List<PowerModel> PowerList = [];

    public IReadOnlyList<PowerModel> Powers => PowerList;

    public bool IsDead { get; internal set; }
    public bool HasEscaped { get; internal set; }
    /// <summary>A stunned monster skips its next move.</summary>
    public bool IsStunned { get; internal set; }
    public bool IsAlive => !IsDead && !HasEscaped && CurrentHp > 0;
    public bool IsPlayer => Player != null;
    public bool IsMonster => Monster != null;
    public bool IsPet => false;

    public bool HasPower<T>() where T : PowerModel => PowerList.Any(p => p is T);

    public T? GetPower<T>() where T : PowerModel => PowerList.OfType<T>().FirstOrDefault();

    public int GetPowerAmount<T>() where T : PowerModel => PowerList.OfType<T>().Sum(p => p.Amount);

    public NCreature? GetCreatureNode() => NCombatRoom.Instance?.GetCreatureNode(this);

    public override string ToString() => $"{Name} {CurrentHp}/{MaxHp}" + (Block > 0 ? $" block {Block}" : "");
}

/// <summary>What one hit did.</summary>
public class DamageResult(Creature target)
{
    public Creature Receiver { get; } = target;
    /// <summary>The hit's damage after modifiers, before block.</summary>
    public int TotalDamage { get; internal set; }
    public int BlockedDamage { get; internal set; }
    /// <summary>The damage block did not absorb.</summary>
    public int UnblockedDamage { get; internal set; }
    /// <summary>The HP actually lost.</summary>
    public int HpLost { get; internal set; }
    public bool WasTargetKilled { get; internal set; }
}
