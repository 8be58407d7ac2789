// Stand-in for the host game: its scene nodes. Nothing is drawn; node singletons stay null unless a host sets them.
using Godot;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Cards;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.CommonUi;
using MegaCrit.Sts2.Core.Nodes.GameActions;

namespace MegaCrit.Sts2.Core.Nodes
{
    public partial class NRun : Control
    {
        public static NRun? Instance { get; set; }

        public Control GlobalUi { get; } = new() { Name = "GlobalUi" };
    }

    public partial class NGame : Control
    {
        public static NGame? Instance { get; set; }

        public void ScreenShake(ShakeStrength strength, ShakeDuration duration) { }
    }
}

namespace MegaCrit.Sts2.Core.Nodes.CommonUi
{
    public partial class NButton : Control
    {
        public bool IsEnabled { get; private set; } = true;

        public void Disable() => IsEnabled = false;

        public void Enable() => IsEnabled = true;
    }
}

namespace MegaCrit.Sts2.Core.Nodes.Cards
{
    public partial class NCard : Control
    {
        /// <summary>A card node holds its energy icon, as the card scene does.</summary>
        public NCard() => AddChild(new TextureRect { Name = "EnergyIcon" });

        public CardModel? Model { get; set; }

        /// <summary>The card nodes on the table now (none unless a host shows cards).</summary>
        public static List<NCard> OnTable { get; } = [];

        public static NCard? FindOnTable(CardModel card, PileType pileType) =>
            OnTable.FirstOrDefault(n => n.Model == card && card.Pile?.Type == pileType);

        public int VisualUpdates { get; private set; }

        public void UpdateVisuals(PileType pileType, CardPreviewMode mode)
        {
            VisualUpdates++;
            VisualsUpdated?.Invoke(this);
        }

        /// <summary>Raised when a card node is redrawn (frameworks refresh their card UIs here).</summary>
        public static event Action<NCard>? VisualsUpdated;

        private void ReloadOverlay() => OverlayReloaded?.Invoke(this);

        /// <summary>Raised when the card's overlay is rebuilt.</summary>
        public static event Action<NCard>? OverlayReloaded;
    }
}

namespace MegaCrit.Sts2.Core.Nodes.Cards.Holders
{
    public partial class NHandCardHolder : Control
    {
        public int Updates { get; private set; }

        public void UpdateCard() => Updates++;
    }
}

namespace MegaCrit.Sts2.Core.Nodes.Combat
{
    public partial class NCreature : Control
    {
        public Creature? Entity { get; set; }

        public Vector2 VfxSpawnPosition => GlobalPosition;

        public Task UpdateIntent(IEnumerable<Creature> targets) => Task.CompletedTask;

        public void ScaleTo(float scale, double duration) { }

        /// <summary>Raised when a creature node enters the tree with its body (frameworks set up its animations here).</summary>
        public static event Action<NCreature>? Readied;

        public override void _Ready() => Readied?.Invoke(this);
    }

    public partial class NCreatureVisuals : Node2D;

    public partial class NEnergyCounter : Control
    {
        /// <summary>Raised when an energy counter enters the tree (frameworks attach their nodes here).</summary>
        public static event Action<NEnergyCounter>? Readied;

        public override void _Ready() => Readied?.Invoke(this);
    }
}

namespace MegaCrit.Sts2.Core.Nodes.Potions
{
    public partial class NPotionPopup(PotionModel potion) : Control
    {
        private NButton? _discardButton;

        public PotionModel Potion { get; } = potion;

        public override void _Ready()
        {
            _discardButton = new NButton { Name = "DiscardButton" };
            AddChild(_discardButton);
        }

        public bool DiscardEnabled => _discardButton?.IsEnabled ?? false;

        public void OnDiscardButtonPressed() => Potion.Discard();
    }
}

namespace MegaCrit.Sts2.Core.Nodes.Rooms
{
    using MegaCrit.Sts2.Core.Nodes.RestSite;

    public partial class NCombatRoom : Control
    {
        public static NCombatRoom? Instance { get; set; }

        public Node2D CombatVfxContainer { get; } = new() { Name = "CombatVfxContainer" };

        public NCreature? GetCreatureNode(Creature creature) =>
            GetChildren().OfType<NCreature>().FirstOrDefault(n => n.Entity == creature);

        public void AddChildSafely(Node? child)
        {
            if (child != null) AddChild(child);
        }
    }

    public partial class NRestSiteRoom : Control
    {
        public static NRestSiteRoom? Instance { get; set; }

        public List<NRestSiteCharacter> CharacterList { get; } = [];

        public IReadOnlyList<NRestSiteCharacter> Characters => CharacterList;

        public void AddChildSafely(Node? child)
        {
            if (child != null) AddChild(child);
        }
    }
}

namespace MegaCrit.Sts2.Core.Nodes.RestSite
{
    public partial class NRestSiteCharacter(Player player) : Node2D
    {
        public Player Player { get; } = player;

        public int Shakes { get; private set; }

        public void Shake() => Shakes++;
    }
}

namespace MegaCrit.Sts2.Core.Nodes.Screens.Map
{
    public partial class NMapScreen : Control
    {
        public static NMapScreen? Instance { get; set; }
    }
}

namespace MegaCrit.Sts2.Core.Commands
{
    public static class NodeExtensions
    {
        /// <summary>Adds the child under the node (nothing when either is missing).</summary>
        public static void AddChildSafely(this Node? parent, Node? child)
        {
            if (parent != null && child != null) parent.AddChild(child);
        }

        /// <summary>Waits for the tween to finish (tweens finish at once here).</summary>
        public static Task AwaitFinished(this Tween tween, Node owner) => Task.CompletedTask;
    }
}
