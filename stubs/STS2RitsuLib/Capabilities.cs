// Replacement for the STS2RitsuLib mod framework: capabilities attached to card models, and the card overlays they contribute.
using System.Runtime.CompilerServices;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Cards;

namespace STS2RitsuLib.Models.Capabilities;

/// <summary>Something attached to a card model (saved and restored by the key it is registered under).</summary>
public abstract class CardCapability;

public record CardOverlayContext(CardModel Card);

/// <summary>An overlay scene shown over a card's frame; the id keeps the same overlay from being added twice.</summary>
public record CardOverlayContribution(string Id, string ScenePath)
{
    public static CardOverlayContribution FromScenePath(string id, string scenePath) => new(id, scenePath);
}

public interface ICardOverlayContributor
{
    IEnumerable<CardOverlayContribution> GetCardOverlays(CardOverlayContext context);
}

public interface ICardOverlayAssetPathContributor
{
    IEnumerable<string> GetCardOverlayAssetPaths(CardModel card);
}

public static class CardCapabilityExtensions
{
    private static readonly ConditionalWeakTable<CardModel, List<CardCapability>> Attached = new();

    /// <summary>The card's capability of the type, attached now if it has none.</summary>
    public static T GetOrCreateCapability<T>(this CardModel card) where T : CardCapability, new()
    {
        var list = Attached.GetValue(card, _ => []);
        if (list.OfType<T>().FirstOrDefault() is { } existing) return existing;
        var created = new T();
        list.Add(created);
        return created;
    }

    /// <summary>A copied card carries the original's capabilities.</summary>
    internal static void CopyFor(CardModel original, CardModel copy)
    {
        if (Attached.TryGetValue(original, out var list)) Attached.AddOrUpdate(copy, [.. list]);
    }

    public static IReadOnlyList<CardCapability> Capabilities(this CardModel card) => Attached.TryGetValue(card, out var list) ? list : [];
}

/// <summary>The overlays a card shows: its asset profile's overlay scene, then each capability's, without repeats.</summary>
public static class CardCapabilityRuntime
{
    /// <summary>The overlay scenes shown on each card node, as last reloaded.</summary>
    public static ConditionalWeakTable<NCard, List<CardOverlayContribution>> Overlays { get; } = new();

    public static List<CardOverlayContribution> OverlaysFor(CardModel card)
    {
        var list = new List<CardOverlayContribution>();
        if (card is Scaffolding.Content.ModCardTemplate { AssetProfile.ResolvedOverlayScenePath: { } path })
            list.Add(CardOverlayContribution.FromScenePath(card.Id.Entry + ".overlay", path));
        foreach (var contributor in card.Capabilities().OfType<ICardOverlayContributor>())
            list.AddRange(contributor.GetCardOverlays(new CardOverlayContext(card)));
        return list.DistinctBy(o => o.Id).ToList();
    }

    internal static void OnOverlayReloaded(NCard node)
    {
        if (node.Model is { } card) Overlays.AddOrUpdate(node, OverlaysFor(card));
    }
}
