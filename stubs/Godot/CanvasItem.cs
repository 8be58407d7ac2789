// Stand-in for the Godot engine: CanvasItem and Node2D, positioned but never drawn.
namespace Godot;

public class CanvasItem : Node
{
    public bool Visible { get; set; } = true;

    public Color Modulate { get; set; } = Colors.White;

    public int ZIndex { get; set; }

    // Outside any viewport this is an empty rect, as in Godot.
    public Rect2 GetViewportRect() => GetViewport()?.GetVisibleRect() ?? default;

    // There is no mouse here.
    public Vector2 GetGlobalMousePosition() => Vector2.Zero;

    // Position within the parent; Node2D and Control show it as Position. Global positions add up
    // the positions of the canvas-item ancestors (scale and rotation are not applied).
    internal Vector2 LocalPosition { get; set; }

    internal Vector2 CanvasPosition =>
        GetParent() is CanvasItem parent ? parent.CanvasPosition + LocalPosition : LocalPosition;
}

public class Node2D : CanvasItem
{
    public Vector2 Position
    {
        get => LocalPosition;
        set => LocalPosition = value;
    }

    public Vector2 GlobalPosition
    {
        get => CanvasPosition;
        set => LocalPosition += value - CanvasPosition;
    }

    public Vector2 Scale { get; set; } = Vector2.One;
}
