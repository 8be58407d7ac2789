// Stand-in for the host game: card, relic and potion pools (the models a character's rewards are drawn from).
using Godot;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Unlocks;

namespace MegaCrit.Sts2.Core.Models;

public abstract class CardPoolModel : AbstractModel
{
    private readonly List<CardModel> _cards = [];

    public virtual string Title => Id.Entry.ToLowerInvariant();
    public virtual string EnergyColorName => "colorless";
    public virtual string TextEnergyIconPath => string.Empty;
    public virtual string BigEnergyIconPath => string.Empty;
    public virtual Color EnergyOutlineColor => new(0f, 0f, 0f);
    public virtual Color DeckEntryCardColor => new(1f, 1f, 1f);
    public virtual Material? PoolFrameMaterial => null;
    public virtual bool IsColorless => false;

    /// <summary>The canonical cards of the pool.</summary>
    public IReadOnlyList<CardModel> AllCards => _cards;

    public void AddCard(CardModel canonical)
    {
        if (!_cards.Contains(canonical)) _cards.Add(canonical);
    }

    /// <summary>The pool's cards the profile has unlocked that fit the run's multiplayer setting.</summary>
    public IEnumerable<CardModel> GetUnlockedCards(UnlockState unlockState, CardMultiplayerConstraint constraint) =>
        _cards.Where(c => unlockState.IsUnlocked(c) &&
                          (c.MultiplayerConstraint != CardMultiplayerConstraint.MultiplayerOnly ||
                           constraint == CardMultiplayerConstraint.Multiplayer));
}

public abstract class RelicPoolModel : AbstractModel
{
    private readonly List<RelicModel> _relics = [];

    public virtual string EnergyColorName => "colorless";
    public virtual string TextEnergyIconPath => string.Empty;
    public virtual string BigEnergyIconPath => string.Empty;

    public IReadOnlyList<RelicModel> AllRelics => _relics;

    public void AddRelic(RelicModel canonical)
    {
        if (!_relics.Contains(canonical)) _relics.Add(canonical);
    }
}

public abstract class PotionPoolModel : AbstractModel
{
    private readonly List<PotionModel> _potions = [];

    public virtual string EnergyColorName => "colorless";
    public virtual string TextEnergyIconPath => string.Empty;
    public virtual string BigEnergyIconPath => string.Empty;

    public IReadOnlyList<PotionModel> AllPotions => _potions;

    public void AddPotion(PotionModel canonical)
    {
        if (!_potions.Contains(canonical)) _potions.Add(canonical);
    }
}
