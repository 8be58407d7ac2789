// Stand-in for the Godot engine: Control, the base of UI nodes; sizes are kept, nothing is laid out.
namespace Godot;

public class Control : CanvasItem
{
    public enum MouseFilterEnum
    {
        Stop = 0,
        Ignore = 2,
    }

    public enum SizeFlags
    {
        Fill = 1,
        ExpandFill = 3,
    }

    public event Action? MouseEntered;

    public event Action? MouseExited;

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

    public Vector2 Size { get; set; }

    public Vector2 CustomMinimumSize { get; set; }

    public MouseFilterEnum MouseFilter { get; set; } = MouseFilterEnum.Stop;

    public SizeFlags SizeFlagsHorizontal { get; set; } = SizeFlags.Fill;

    public SizeFlags SizeFlagsVertical { get; set; } = SizeFlags.Fill;

    public string TooltipText { get; set; } = "";

    // Content is never measured here (no fonts or textures), so it needs no room of its own.
    public Vector2 GetMinimumSize() => Vector2.Zero;

    // Nothing is drawn, so theme overrides are accepted and not kept.
    public void AddThemeColorOverride(string name, Color color) { }

    public void AddThemeConstantOverride(string name, int constant) { }

    public void AddThemeFontSizeOverride(string name, int fontSize) { }

    public void AddThemeStyleboxOverride(string name, StyleBox stylebox) { }
}
