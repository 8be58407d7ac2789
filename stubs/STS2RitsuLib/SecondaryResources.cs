// Replacement for the STS2RitsuLib mod framework: secondary resources (per-player amounts such as mana), their commands, card costs, payment and listener hooks.
using System.Runtime.CompilerServices;
using Godot;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Hooks;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Cards;

namespace STS2RitsuLib.Combat.SecondaryResources;

public enum SecondaryResourceTurnStartPolicy
{
    /// <summary>The amount is kept from turn to turn (it never leaves [min, max]).</summary>
    KeepWithinMax,
}

public enum SecondaryResourcePersistencePolicy
{
    /// <summary>The amount stays with the player for the whole run, between fights.</summary>
    PersistForRun,
}

/// <summary>A secondary resource: its starting amount, bounds, policies and icons. The registry gives it its Id.</summary>
public class SecondaryResourceDefinition(
    int initialAmount,
    string? displayName,
    int minAmount,
    int maxAmount,
    SecondaryResourceTurnStartPolicy turnStartPolicy,
    SecondaryResourcePersistencePolicy persistencePolicy,
    string? titleLocKey,
    string? descriptionLocKey,
    string? color,
    string? iconPath,
    string? costIconPath)
{
    public string Id { get; internal set; } = "";
    public string LocalId { get; internal set; } = "";
    public int InitialAmount { get; } = initialAmount;
    public string? DisplayName { get; } = displayName;
    public int MinAmount { get; } = minAmount;
    public int MaxAmount { get; } = maxAmount;
    public SecondaryResourceTurnStartPolicy TurnStartPolicy { get; } = turnStartPolicy;
    public SecondaryResourcePersistencePolicy PersistencePolicy { get; } = persistencePolicy;
    public string? TitleLocKey { get; } = titleLocKey;
    public string? DescriptionLocKey { get; } = descriptionLocKey;
    public string? Color { get; } = color;
    public string? IconPath { get; } = iconPath;
    public string? CostIconPath { get; } = costIconPath;

    /// <summary>Shown in the combat UI even at 0, in this order (null when only shown while above 0).</summary>
    public int? CombatUiOrder { get; internal set; }
}

/// <summary>A mod's secondary resources.</summary>
public class SecondaryResourceRegistry(string modId)
{
    public string ModId { get; } = modId;

    /// <summary>Registers the resource under {MODID}_SECONDARY_RESOURCE_{LOCALID}.</summary>
    public SecondaryResourceDefinition Register(string localId, SecondaryResourceDefinition definition)
    {
        definition.LocalId = localId;
        definition.Id = $"{ModId.ToUpperInvariant()}_SECONDARY_RESOURCE_{localId.ToUpperInvariant()}";
        SecondaryResourceRuntime.Definitions[definition.Id] = definition;
        return definition;
    }

    public void AlwaysShowInCombatUi(string localId, int order) => Find(localId).CombatUiOrder = order;

    /// <summary>A node shown on every card node: created once under the card by create, refreshed by refresh.</summary>
    public void RegisterCardUi<TNode>(string key, Func<Node, TNode> create, Action<SecondaryResourceCardUiContext<TNode>> refresh)
        where TNode : Node =>
        SecondaryResourceRuntime.CardUis[$"{ModId}:{key}"] =
            new SecondaryResourceCardUi(key, create, (node, card) => refresh(new SecondaryResourceCardUiContext<TNode>((TNode)node, card)));

    private SecondaryResourceDefinition Find(string localId) =>
        SecondaryResourceRuntime.Definitions.Values.First(d => d.LocalId == localId && d.Id.StartsWith(ModId.ToUpperInvariant() + "_"));
}

/// <summary>A registered card UI: makes its node under a card node and refreshes it.</summary>
public class SecondaryResourceCardUi(string key, Func<Node, Node> create, Action<Node, CardModel?> refresh)
{
    public string Key { get; } = key;

    /// <summary>The UI node under the card node (created the first time), refreshed for the card's model.</summary>
    public Node Refresh(NCard cardNode)
    {
        var node = cardNode.GetNodeOrNull<Node>(Key);
        if (node == null)
        {
            node = create(cardNode);
            node.Name = Key;
            cardNode.AddChild(node);
        }
        refresh(node, cardNode.Model);
        return node;
    }
}

public record SecondaryResourceCardUiContext<TNode>(TNode Node, CardModel? Card);

public class SecondaryResourceCardCostUiStyle
{
    public Vector2 IconSize { get; set; } = new(32, 32);
    public int FontSize { get; set; } = 16;
}

/// <summary>A card's cost in one resource: its icon and the effective amount; hidden when the card has no such cost.</summary>
public partial class NSecondaryResourceCardCostUi : Control
{
    public string ResourceId { get; private set; } = "";
    public SecondaryResourceCardCostUiStyle Style { get; private set; } = new();
    public Label Amount { get; } = new() { Name = "Amount" };

    public static NSecondaryResourceCardCostUi Create(string resourceId, SecondaryResourceCardCostUiStyle style)
    {
        var ui = new NSecondaryResourceCardCostUi { ResourceId = resourceId, Style = style, Size = style.IconSize };
        ui.AddChild(new TextureRect { Name = "Icon", Size = style.IconSize });
        ui.AddChild(ui.Amount);
        return ui;
    }

    public void Refresh<TNode>(SecondaryResourceCardUiContext<TNode> context)
    {
        var cost = context.Card?.SecondaryCosts().Get(ResourceId);
        Visible = cost != null;
        if (cost == null || context.Card == null) return;
        Amount.Text = cost.IsX ? "X" : SecondaryResourceRuntime.EffectiveCost(context.Card, ResourceId, cost).ToString();
    }
}

/// <summary>A card's cost: a fixed amount, or X (all the player has).</summary>
public class SecondaryResourceCost
{
    private SecondaryResourceCost(int amount, bool isX, int multiplier)
    {
        Amount = amount;
        IsX = isX;
        Multiplier = multiplier;
    }

    public int Amount { get; }
    public bool IsX { get; }
    public int Multiplier { get; }

    public static SecondaryResourceCost Fixed(int amount) => new(amount, false, 1);

    /// <summary>An X cost: the play spends all of the resource; the amount paid is reported to the play.</summary>
    public static SecondaryResourceCost X(int multiplier) => new(0, true, multiplier);

    public override string ToString() => IsX ? "X" : Amount.ToString();
}

/// <summary>A card's secondary costs, by resource id.</summary>
public class SecondaryCostSet
{
    private static readonly ConditionalWeakTable<CardModel, SecondaryCostSet> Sets = new();

    private readonly Dictionary<string, SecondaryResourceCost> _costs = new();

    public IReadOnlyDictionary<string, SecondaryResourceCost> All => _costs;

    public SecondaryCostSet Set(string resourceId, int amount) => Set(resourceId, SecondaryResourceCost.Fixed(amount));

    public SecondaryCostSet Set(string resourceId, SecondaryResourceCost cost)
    {
        _costs[resourceId] = cost;
        return this;
    }

    public SecondaryResourceCost? Get(string resourceId) => _costs.GetValueOrDefault(resourceId);

    internal static SecondaryCostSet Of(CardModel card) => Sets.GetValue(card, _ => new SecondaryCostSet());

    /// <summary>A copied card keeps its own copy of the original's costs.</summary>
    internal static void CopyFor(CardModel original, CardModel copy)
    {
        var set = new SecondaryCostSet();
        foreach (var (id, cost) in Of(original)._costs) set._costs[id] = cost;
        Sets.AddOrUpdate(copy, set);
    }
}

/// <summary>What a play paid in each secondary resource.</summary>
public class SecondaryResourcePayment
{
    internal readonly Dictionary<string, int> Paid = new();

    public int Value(string resourceId) => Paid.GetValueOrDefault(resourceId);
}

public static class SecondaryResourceExtensions
{
    private static readonly ConditionalWeakTable<CardPlay, SecondaryResourcePayment> Payments = new();

    public static SecondaryCostSet SecondaryCosts(this CardModel card) => SecondaryCostSet.Of(card);

    /// <summary>The secondary resources this play paid.</summary>
    public static SecondaryResourcePayment SecondaryResources(this CardPlay cardPlay) => Payments.GetValue(cardPlay, _ => new SecondaryResourcePayment());
}

public record SecondaryResourceContext(SecondaryResourceDefinition Definition, Player? Player, AbstractModel? Source);

public record SecondaryResourceMaxContext(SecondaryResourceDefinition Definition, Player? Player);

public record SecondaryResourceCostContext(SecondaryResourceDefinition Definition, Player? Player, CardModel? Card);

public record SecondaryResourceChangeContext(SecondaryResourceDefinition Definition, Player? Player, int OldAmount, int NewAmount, AbstractModel? Source);

/// <summary>Hooks a model can implement; each has a default, so a model implements only the ones it needs.</summary>
public interface ISecondaryResourceHookListener
{
    decimal ModifyMaxSecondaryResource(SecondaryResourceMaxContext context, decimal amount) => amount;

    bool ShouldGainSecondaryResource(SecondaryResourceContext context, decimal amount) => true;

    Task AfterSecondaryResourceChanged(SecondaryResourceChangeContext context) => Task.CompletedTask;

    decimal ModifySecondaryResourceCost(SecondaryResourceCostContext context, decimal currentCost) => currentCost;
}

public static class SecondaryResourceCmd
{
    /// <summary>The player's amount (the starting amount before any change; 0 for no player or an unknown resource).</summary>
    public static int Get(Player? player, string resourceId) =>
        player == null ? 0 : SecondaryResourceRuntime.Amounts(player).TryGetValue(resourceId, out var amount) ? amount
            : SecondaryResourceRuntime.Definitions.GetValueOrDefault(resourceId)?.InitialAmount ?? 0;

    /// <summary>Adds the amount unless a listener refuses the gain; kept within [min, max].</summary>
    public static async Task Gain(Player player, string resourceId, int amount, AbstractModel? source = null)
    {
        var definition = SecondaryResourceRuntime.Definition(resourceId);
        var context = new SecondaryResourceContext(definition, player, source);
        if (SecondaryResourceRuntime.Listeners(player).Any(l => !l.ShouldGainSecondaryResource(context, amount))) return;
        await SecondaryResourceRuntime.Change(player, definition, Get(player, resourceId) + amount, source);
    }

    public static Task Spend(Player player, string resourceId, int amount, AbstractModel? source = null, CardModel? card = null) =>
        SecondaryResourceRuntime.Change(player, SecondaryResourceRuntime.Definition(resourceId), Get(player, resourceId) - amount, source ?? card);

    public static Task Set(Player player, string resourceId, int value, AbstractModel? source = null) =>
        SecondaryResourceRuntime.Change(player, SecondaryResourceRuntime.Definition(resourceId), value, source);
}

/// <summary>Per-player amounts, the max and cost hooks, and the card play checks and payments the host calls.</summary>
public static class SecondaryResourceRuntime
{
    public static Dictionary<string, SecondaryResourceDefinition> Definitions { get; } = new();

    private static readonly ConditionalWeakTable<Player, Dictionary<string, int>> Stored = new();

    /// <summary>Every mod's card UIs, by mod and key.</summary>
    internal static Dictionary<string, SecondaryResourceCardUi> CardUis { get; } = new();

    /// <summary>A card node was redrawn: every registered card UI is made (once) and refreshed on it.</summary>
    internal static void RefreshCardUis(NCard node)
    {
        foreach (var ui in CardUis.Values) ui.Refresh(node);
    }

    private static bool _installed;

    internal static Dictionary<string, int> Amounts(Player player) => Stored.GetValue(player, _ => new Dictionary<string, int>());

    internal static SecondaryResourceDefinition Definition(string resourceId) =>
        Definitions.TryGetValue(resourceId, out var d) ? d : throw new KeyNotFoundException($"No secondary resource {resourceId}.");

    internal static IEnumerable<ISecondaryResourceHookListener> Listeners(Player player) =>
        Hook.ListenersFor(player).OfType<ISecondaryResourceHookListener>();

    /// <summary>The resource's max for the player, through every listener.</summary>
    public static int MaxFor(Player player, SecondaryResourceDefinition definition)
    {
        decimal max = definition.MaxAmount;
        var context = new SecondaryResourceMaxContext(definition, player);
        foreach (var listener in Listeners(player)) max = listener.ModifyMaxSecondaryResource(context, max);
        return (int)Math.Min(max, int.MaxValue);
    }

    internal static async Task Change(Player player, SecondaryResourceDefinition definition, int value, AbstractModel? source)
    {
        var old = SecondaryResourceCmd.Get(player, definition.Id);
        var clamped = Math.Clamp(value, definition.MinAmount, Math.Max(definition.MinAmount, MaxFor(player, definition)));
        Amounts(player)[definition.Id] = clamped;
        if (clamped == old) return;
        var context = new SecondaryResourceChangeContext(definition, player, old, clamped, source);
        foreach (var listener in Listeners(player).ToList()) await listener.AfterSecondaryResourceChanged(context);
    }

    /// <summary>A fixed cost after every listener's change, never below 0.</summary>
    public static int EffectiveCost(CardModel card, string resourceId, SecondaryResourceCost cost)
    {
        if (card.Owner is not { } owner || !Definitions.TryGetValue(resourceId, out var definition)) return cost.Amount;
        decimal amount = cost.Amount;
        var context = new SecondaryResourceCostContext(definition, owner, card);
        foreach (var listener in Listeners(owner)) amount = listener.ModifySecondaryResourceCost(context, amount);
        return Math.Max(0, (int)amount);
    }

    /// <summary>Not playable while a fixed cost is more than the player has.</summary>
    private static UnplayableReason CheckAffordable(CardModel card)
    {
        if (card.Owner is not { } owner) return UnplayableReason.None;
        foreach (var (id, cost) in card.SecondaryCosts().All)
        {
            if (!cost.IsX && EffectiveCost(card, id, cost) > SecondaryResourceCmd.Get(owner, id))
                return UnplayableReason.NotEnoughSecondaryResource;
        }
        return UnplayableReason.None;
    }

    /// <summary>Pays the play's secondary costs before OnPlay; an X cost spends all the player has.</summary>
    private static async Task Pay(CardPlay play)
    {
        if (play.Card.Owner is not { } owner) return;
        var paid = play.SecondaryResources();
        foreach (var (id, cost) in play.Card.SecondaryCosts().All)
        {
            var amount = cost.IsX ? SecondaryResourceCmd.Get(owner, id) : EffectiveCost(play.Card, id, cost);
            paid.Paid[id] = amount;
            if (amount > 0) await SecondaryResourceCmd.Spend(owner, id, amount, play.Card);
        }
    }

    /// <summary>The state line of a resource shown in combat (always) or, out of combat, while above 0.</summary>
    private static string StateLines(Player player)
    {
        var lines = "";
        foreach (var definition in Definitions.Values.OrderBy(d => d.CombatUiOrder ?? int.MaxValue))
        {
            var amount = SecondaryResourceCmd.Get(player, definition.Id);
            if (amount > 0 || (definition.CombatUiOrder != null && player.PlayerCombatState != null))
                lines += $"  {definition.LocalId}: {amount}\n";
        }
        return lines;
    }

    internal static void Install()
    {
        if (_installed) return;
        _installed = true;
        CardModel.ExtraPlayChecks.Add(CheckAffordable);
        CombatManager.ExtraPayments.Add(Pay);
        MegaCrit.Sts2.Host.Host.ExtraStateLines.Add(StateLines);
    }
}
