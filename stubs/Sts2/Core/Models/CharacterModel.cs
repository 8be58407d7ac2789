// Stand-in for the host game: the character model (starting HP, gold, energy, deck, relics and pools).
using Godot;
using MegaCrit.Sts2.Core.Entities.Characters;

namespace MegaCrit.Sts2.Core.Models;

public abstract class CharacterModel : AbstractModel
{
    public abstract int StartingHp { get; }
    public virtual int StartingGold => 99;
    public virtual int MaxEnergy => 3;

    public abstract CardPoolModel CardPool { get; }
    public abstract RelicPoolModel RelicPool { get; }
    public abstract PotionPoolModel PotionPool { get; }

    /// <summary>The canonical cards of a new run's deck.</summary>
    public virtual IEnumerable<CardModel> StartingDeck => [];

    /// <summary>The canonical relics a new run starts with.</summary>
    public virtual IEnumerable<RelicModel> StartingRelics => [];

    public virtual float CastAnimDelay => 0.25f;
    public virtual float AttackAnimDelay => 0.25f;
    public virtual CharacterGender Gender => CharacterGender.Neutral;
    public virtual Color NameColor => new(1f, 1f, 1f);
    public virtual Color EnergyLabelOutlineColor => new(0f, 0f, 0f);
    public virtual Color MapDrawingColor => new(1f, 1f, 1f);
    public virtual List<string> GetArchitectAttackVfx() => [];

    /// <summary>The character whose finished run unlocks this one, if any.</summary>
    protected virtual Type? UnlocksAfterRunAsType => null;

    public Type? UnlocksAfterRunAs => UnlocksAfterRunAsType;

    public virtual bool RequiresEpochAndTimeline => false;
}
