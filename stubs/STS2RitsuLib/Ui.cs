// Replacement for the STS2RitsuLib mod framework: UI services (hand outlines, node attachments, top-bar buttons, toasts, relic right-click, corner labels).
using Godot;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Models;

namespace STS2RitsuLib.Scaffolding.Cards.HandOutline
{
    /// <summary>When a card in hand is outlined, and in which colour.</summary>
    public record ModCardHandOutlineRule(Func<CardModel, bool> When, Color Color, bool RecomputeEveryFrame);

    public static class ModCardHandOutlineRules
    {
        public static ModCardHandOutlineRule Fixed(Func<CardModel, bool> when, Color color, bool recomputeEveryFrame) =>
            new(when, color, recomputeEveryFrame);
    }

    public static class ModCardHandOutlineRegistry
    {
        public static Dictionary<Type, ModCardHandOutlineRule> Rules { get; } = new();

        public static void Register<TCard>(ModCardHandOutlineRule rule) where TCard : CardModel => Rules[typeof(TCard)] = rule;

        /// <summary>The outline colour of the card now (its rule evaluated), or null when it has none.</summary>
        public static Color? OutlineFor(CardModel card) =>
            Rules.TryGetValue(card.GetType(), out var rule) && rule.When(card) ? rule.Color : null;

        /// <summary>The state line naming the player's outlined hand cards with their colours, when any are.</summary>
        internal static string StateLine(Player player)
        {
            var outlined = (player.PlayerCombatState?.Hand.Cards ?? [])
                .Select(card => (card, color: OutlineFor(card))).Where(o => o.color != null)
                .Select(o => $"{o.card} ({Hex(o.color!.Value)})").ToList();
            return outlined.Count > 0 ? $"  outlined: {string.Join(", ", outlined)}\n" : "";
        }

        private static string Hex(Color c) => $"#{(int)Math.Round(c.R * 255):x2}{(int)Math.Round(c.G * 255):x2}{(int)Math.Round(c.B * 255):x2}";
    }
}

namespace STS2RitsuLib.Scaffolding.Godot.NodeAttachments
{
    using global::Godot;

    public enum NodeAttachmentDuplicatePolicy { ReuseExisting }

    public class NodeAttachmentOptions
    {
        public string Name { get; set; } = "";
        public NodeAttachmentDuplicatePolicy DuplicatePolicy { get; set; }
    }

    /// <summary>A child scene added under every ready node of a type.</summary>
    public record NodeAttachment(string Key, Type ParentType, string ScenePath, NodeAttachmentOptions Options, Action<Node> Attach);

    public class ModNodeAttachmentRegistry
    {
        private static readonly Dictionary<string, ModNodeAttachmentRegistry> ByMod = new();

        public static List<NodeAttachment> Attachments { get; } = [];

        public static ModNodeAttachmentRegistry For(string modId)
        {
            if (!ByMod.TryGetValue(modId, out var registry)) ByMod[modId] = registry = new ModNodeAttachmentRegistry();
            return registry;
        }

        /// <summary>
        /// When a TParent is ready: the scene instantiated as TChild (a plain TChild when the scene cannot be loaded), named,
        /// added under it and configured.
        /// </summary>
        public void RegisterReadyChildFromScene<TParent, TChild>(string key, string scenePath, Action<TParent, TChild> configure,
            NodeAttachmentOptions options) where TParent : Node where TChild : Node
        {
            Attachments.Add(new NodeAttachment(key, typeof(TParent), scenePath, options, parent =>
            {
                if (options.DuplicatePolicy == NodeAttachmentDuplicatePolicy.ReuseExisting && parent.GetNodeOrNull<Node>(options.Name) != null) return;
                var child = ResourceLoader.Load<PackedScene>(scenePath)?.Instantiate<TChild>() ?? Activator.CreateInstance<TChild>();
                child.Name = options.Name;
                parent.AddChild(child);
                configure((TParent)parent, child);
            }));
        }

        /// <summary>Runs every attachment whose parent type the ready node has.</summary>
        public static void OnNodeReady(Node node)
        {
            foreach (var attachment in Attachments.Where(a => a.ParentType.IsInstanceOfType(node))) attachment.Attach(node);
        }
    }
}

namespace STS2RitsuLib.TopBar
{
    public record ModTopBarButtonContext(Player? Player);

    public interface IModTopBarButtonHandler
    {
        void OnClick(ModTopBarButtonContext ctx);
        bool IsVisible(ModTopBarButtonContext ctx);
        bool IsOpen(ModTopBarButtonContext ctx);
        int GetCount(ModTopBarButtonContext ctx);
    }

    public record ModTopBarButton(string ModId, string Id, string? IconPath, int Order, IModTopBarButtonHandler Handler);

    public static class ModTopBarButtonRegistry
    {
        public static List<ModTopBarButton> Buttons { get; } = [];

        /// <summary>The buttons shown for the player, in order.</summary>
        public static IEnumerable<ModTopBarButton> Visible(Player? player) =>
            Buttons.Where(b => b.Handler.IsVisible(new ModTopBarButtonContext(player))).OrderBy(b => b.Order);

        /// <summary>A click on the run's top-bar button with the id: its handler's OnClick, when it is shown to the local player.</summary>
        internal static bool Click(string id)
        {
            var player = MegaCrit.Sts2.Core.Context.LocalContext.GetMe(MegaCrit.Sts2.Core.Runs.RunManager.Instance.DebugOnlyGetState());
            if (Visible(player).FirstOrDefault(b => b.Id == id) is not { } button) return false;
            button.Handler.OnClick(new ModTopBarButtonContext(player));
            return true;
        }
    }
}

namespace STS2RitsuLib.Ui.Toast
{
    public enum RitsuToastLevel { Info }

    public record RitsuToastRequest(string? CustomText = null, string? CustomTitle = null, string? IconPath = null,
        RitsuToastLevel Level = RitsuToastLevel.Info, double Duration = 3.0);

    public static class RitsuToastService
    {
        /// <summary>The toasts shown so far (nothing is drawn; a host reads them here).</summary>
        public static List<RitsuToastRequest> Shown { get; } = [];

        public static void Show(RitsuToastRequest request) => Shown.Add(request);

        public static void ShowInfo(string message) => Show(new RitsuToastRequest(message));
    }
}

namespace STS2RitsuLib.Interactions.RightClick
{
    public record ModRightClickContext(Player? Player, RelicModel Relic);

    public record ModRightClickExecutionContext(Player? Player, RelicModel Relic);

    public interface IModRightClickableRelic
    {
        bool CanHandleRightClickLocal(ModRightClickContext context);
        Task OnRightClick(ModRightClickExecutionContext context);
    }

    public static class ModRightClick
    {
        /// <summary>A right-click on an owned relic: runs it when the relic says it can handle it; false otherwise.</summary>
        public static async Task<bool> Click(RelicModel relic)
        {
            if (relic is not IModRightClickableRelic clickable || !clickable.CanHandleRightClickLocal(new ModRightClickContext(relic.Owner, relic)))
                return false;
            await clickable.OnRightClick(new ModRightClickExecutionContext(relic.Owner, relic));
            return true;
        }
    }
}

namespace STS2RitsuLib.Combat.Ui.ExtraCornerAmountLabels
{
    public enum ExtraIconAmountLabelCorner { TopLeft, TopRight, BottomLeft, BottomRight }

    /// <summary>An extra label in a corner of a relic or power icon: plain text or BBCode.</summary>
    public record ExtraIconAmountLabelSpec(ExtraIconAmountLabelCorner Corner, string Text, bool IsRichText)
    {
        public static ExtraIconAmountLabelSpec Plain(ExtraIconAmountLabelCorner corner, string text) => new(corner, text, false);

        public static ExtraIconAmountLabelSpec RichText(ExtraIconAmountLabelCorner corner, string bbcode) => new(corner, bbcode, true);
    }

    public interface IRelicExtraIconAmountLabelSpecsProvider
    {
        IReadOnlyList<ExtraIconAmountLabelSpec> GetRelicExtraIconAmountLabelSpecs();
    }

    public interface IRelicExtraIconAmountLabelsChangeSource
    {
        event Action? RelicExtraIconAmountLabelsInvalidated;
    }

    public interface IPowerExtraIconAmountLabelSpecsProvider
    {
        IReadOnlyList<ExtraIconAmountLabelSpec> GetPowerExtraIconAmountLabelSpecs();
        event Action? PowerExtraIconAmountLabelsInvalidated;
    }
}
