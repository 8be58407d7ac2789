// Replacement for the BaseLib mod framework: the bases of a mod's cards, relics and powers, and the marker of mod content.
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Models;

namespace BaseLib.Abstracts;

/// <summary>Marks a model as mod content: BaseLib registers it when its assembly is loaded.</summary>
public interface ICustomModel;

/// <summary>A card that the transcendence effect turns into another card.</summary>
public interface ITranscendenceCard
{
    CardModel GetTranscendenceTransformedCard();
}

public abstract class CustomCardModel : CardModel, ICustomModel
{
    protected CustomCardModel(int cost, CardType type, CardRarity rarity, TargetType target,
        bool showInCardLibrary = true, bool autoAdd = true)
        : base(cost, type, rarity, target, showInCardLibrary)
    {
        AutoAdd = autoAdd;
    }

    /// <summary>Whether registration puts the card into the pool its [Pool] names.</summary>
    public bool AutoAdd { get; }
}

public abstract class CustomRelicModel : RelicModel, ICustomModel
{
    protected CustomRelicModel(bool canBeGeneratedInRun = true)
    {
        CanBeGeneratedInRun = canBeGeneratedInRun;
    }

    /// <summary>Whether random relic generation during a run may pick this relic.</summary>
    public bool CanBeGeneratedInRun { get; }
}

public abstract class CustomPowerModel : PowerModel, ICustomModel
{
    /// <summary>The small icon's resource path; null keeps the host's own.</summary>
    public virtual string? CustomPackedIconPath => null;

    /// <summary>The big icon's resource path; null keeps the host's own.</summary>
    public virtual string? CustomBigIconPath => null;
}
