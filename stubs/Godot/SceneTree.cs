// Stand-in for the Godot engine: Engine, the one SceneTree with its root Window, and Viewport.
namespace Godot;

public static class Engine
{
    internal static SceneTree Tree { get; } = new();

    public static MainLoop GetMainLoop() => Tree;
}

public class MainLoop : GodotObject
{
}

// Nodes under Root are inside the tree; no frames run.
public class SceneTree : MainLoop
{
    public Window Root { get; } = new() { Name = "root" };
}

public class Viewport : Node
{
    // Every viewport shows the game's 1920x1080 design size.
    public Rect2 GetVisibleRect() => new(Vector2.Zero, new Vector2(1920, 1080));
}

public class Window : Viewport
{
}
