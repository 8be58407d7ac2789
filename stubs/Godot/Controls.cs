// Stand-in for the Godot engine: the UI controls the mods build (labels, buttons, panels, grids, images).
namespace Godot;

/// <summary>
/// Controls only hold their settings: nothing draws or clicks them, and each enum keeps some of
/// Godot's members, at Godot's values.
/// </summary>
public enum HorizontalAlignment
{
    Left = 0,
    Center = 1,
}

public enum VerticalAlignment
{
    Top = 0,
    Center = 1,
}

public static class TextServer
{
    public enum AutowrapMode
    {
        Off = 0,
        Word = 2,
    }
}

public class Label : Control
{
    public string Text { get; set; } = "";

    public TextServer.AutowrapMode AutowrapMode { get; set; } = TextServer.AutowrapMode.Off;

    public HorizontalAlignment HorizontalAlignment { get; set; } = HorizontalAlignment.Left;

    public VerticalAlignment VerticalAlignment { get; set; } = VerticalAlignment.Top;
}

public class BaseButton : Control
{
    public event Action? Pressed;

    public bool Disabled { get; set; }
}

public class Button : BaseButton
{
    public string Text { get; set; } = "";

    public bool Flat { get; set; }
}

public class Panel : Control
{
}

public class ColorRect : Control
{
    public Color Color { get; set; } = Colors.White;
}

public class GridContainer : Control
{
    public int Columns { get; set; } = 1;
}

public class TextureRect : Control
{
    public enum ExpandModeEnum
    {
        KeepSize = 0,
        IgnoreSize = 1,
    }

    public enum StretchModeEnum
    {
        Scale = 0,
        KeepAspectCentered = 5,
    }

    public Texture2D? Texture { get; set; }

    public ExpandModeEnum ExpandMode { get; set; } = ExpandModeEnum.KeepSize;

    public StretchModeEnum StretchMode { get; set; } = StretchModeEnum.Scale;
}
