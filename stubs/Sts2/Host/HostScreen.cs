// Stand-in for the host game: the host driver's run ending, unlock report, screen nodes and top bar (nothing is drawn).
using System.Text;
using Godot;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Cards;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Screens.Map;
using MegaCrit.Sts2.Core.Runs;
using MegaCrit.Sts2.Core.Unlocks;

namespace MegaCrit.Sts2.Host;

public static partial class Host
{
    /// <summary>Ends the run, won or lost (there is no map here, so the last boss is not fought to win it).</summary>
    public static void EndRun(bool won) => RunManager.Instance.EndRun(won);

    /// <summary>The profile's obtained epochs, what frameworks add about their epochs, and the models still locked.</summary>
    public static string DescribeUnlocks()
    {
        var state = UnlockState.Current;
        var text = new StringBuilder();
        text.AppendLine("obtained epochs: " + (state.ObtainedEpochs.Count > 0 ? string.Join(", ", state.ObtainedEpochs.Order()) : "none"));
        foreach (var line in UnlockLines) text.Append(line(state));
        foreach (var kind in ModelDb.All.Where(m => !state.IsUnlocked(m)).GroupBy(m => m.Id.Category.ToLowerInvariant()).OrderBy(g => g.Key))
            text.AppendLine($"locked {kind.Key} ({kind.Count()}): {string.Join(", ", kind.Select(m => m.GetType().Name).Order())}");
        return text.ToString();
    }

    /// <summary>Lines frameworks add to the unlock report (their stories and epochs).</summary>
    public static List<Func<UnlockState, string>> UnlockLines { get; } = [];

    /// <summary>What frameworks do when a top-bar button is clicked: true when one of theirs took the click.</summary>
    public static List<Func<string, bool>> TopBarClickHandlers { get; } = [];

    /// <summary>Clicks the run's top-bar button with the id (the screen shown first if it is not); false when no shown button has it.</summary>
    public static bool ClickTopBar(string id)
    {
        if (NMapScreen.Instance is not { } map || !map.IsInsideTree()) ShowUi();
        return TopBarClickHandlers.Any(handler => handler(id));
    }

    /// <summary>
    /// Shows the host's screen under the scene root, then runs one frame: the map screen (NMapScreen.Instance), each
    /// player's creature with a plain body (a visuals node holding one sprite), the energy counter, and a card node per
    /// hand card. Shown nodes stay, with what is open on them and what they play; the creatures of another run go, and
    /// the hand is made anew, each card node redrawn.
    /// </summary>
    public static Node ShowUi()
    {
        var root = ((SceneTree)Engine.GetMainLoop()).Root;
        if (root.GetNodeOrNull<Control>("Screen") is not { } screen) root.AddChild(screen = new Control { Name = "Screen" });
        if (screen.GetNodeOrNull<NMapScreen>("MapScreen") == null) screen.AddChild(new NMapScreen { Name = "MapScreen" });
        NMapScreen.Instance = screen.GetNode<NMapScreen>("MapScreen");
        var creatures = screen.GetChildren().OfType<NCreature>().ToList();
        foreach (var gone in creatures.Where(n => Run.Players.All(p => p.Creature != n.Entity))) gone.QueueFree();
        foreach (var player in Run.Players.Where(p => creatures.All(n => n.Entity != p.Creature)))
        {
            var body = new NCreatureVisuals { Name = "Visuals" };
            body.AddChild(new AnimatedSprite2D { Name = "AnimatedSprite2D" });
            var creature = new NCreature { Name = player.Character.GetType().Name, Entity = player.Creature };
            creature.AddChild(body);
            screen.AddChild(creature);
        }
        if (screen.GetNodeOrNull<NEnergyCounter>("EnergyCounter") == null) screen.AddChild(new NEnergyCounter { Name = "EnergyCounter" });
        screen.GetNodeOrNull<Node>("Hand")?.QueueFree();
        NCard.OnTable.Clear();
        var hand = new Control { Name = "Hand" };
        foreach (var card in Player.PlayerCombatState?.Hand.Cards ?? [])
        {
            var node = new NCard { Name = card.GetType().Name, Model = card };
            hand.AddChild(node);
            NCard.OnTable.Add(node);
        }
        screen.AddChild(hand);
        foreach (var node in NCard.OnTable) node.UpdateVisuals(PileType.Hand, CardPreviewMode.Normal);
        Frame();
        return screen;
    }

    /// <summary>One frame: every node in the tree processes, parents before children.</summary>
    public static void Frame()
    {
        static void Process(Node node)
        {
            node._Process(1.0 / 60);
            foreach (var child in node.GetChildren()) Process(child);
        }
        Process(((SceneTree)Engine.GetMainLoop()).Root);
    }

    /// <summary>
    /// The node tree as text, a line per node: its name (and type), text, animation, tooltip and whether it is disabled or
    /// hidden. A run of nameless siblings alike to the first is told in one line.
    /// </summary>
    public static string NodeTree(Node node, int depth = 0)
    {
        var line = new StringBuilder(new string(' ', 2 * depth)).Append(node.Name);
        if (!node.Name.StartsWith(node.GetType().Name)) line.Append($" <{node.GetType().Name}>");
        if (node is Label { Text: { Length: > 0 } label }) line.Append($" \"{label}\"");
        if (node is Button { Text: { Length: > 0 } button }) line.Append($" \"{button}\"");
        if (node is AnimatedSprite2D sprite) line.Append($" playing {sprite.Animation}");
        if (node is Control { TooltipText.Length: > 0 } tipped) line.Append($" tip \"{tipped.TooltipText.Replace("\n", " ")}\"");
        if (node is BaseButton { Disabled: true }) line.Append(" disabled");
        if (node is CanvasItem { Visible: false }) line.Append(" hidden");
        var text = new StringBuilder().AppendLine(line.ToString());
        var children = node.GetChildren().ToList();
        for (var first = 0; first < children.Count;)
        {
            var shape = Shape(children[first]);
            var next = first + 1;
            while (shape != null && next < children.Count && Shape(children[next]) == shape) next++;
            text.Append(NodeTree(children[first], depth + 1));
            if (next - first > 1)
                text.AppendLine($"{new string(' ', 2 * depth + 2)}{children[first + 1].Name} .. {children[next - 1].Name}: alike ({next - first - 1})");
            first = next;
        }
        return text.ToString();
    }

    /// <summary>A nameless node's type and subtree without its own name (null for a named node).</summary>
    private static string? Shape(Node node) =>
        node.Name.StartsWith(node.GetType().Name) ? node.GetType().Name + NodeTree(node)[node.Name.Length..] : null;
}
