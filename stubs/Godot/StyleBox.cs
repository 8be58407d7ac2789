// Stand-in for the Godot engine: StyleBox and StyleBoxFlat, the panel looks the gallery sets (never drawn).
namespace Godot;

/// <summary>
/// Keeps box looks as plain data, without Godot's SetBorderWidthAll or SetCornerRadiusAll.
/// </summary>
public class StyleBox : Resource
{
}

public class StyleBoxFlat : StyleBox
{
    public Color BgColor { get; set; } = new(0.6f, 0.6f, 0.6f);

    public Color BorderColor { get; set; } = new(0.8f, 0.8f, 0.8f);

    public Color ShadowColor { get; set; } = new(0f, 0f, 0f, 0.6f);

    public int BorderWidthBottom { get; set; }

    public int BorderWidthLeft { get; set; }

    public int BorderWidthRight { get; set; }

    public int BorderWidthTop { get; set; }

    public int CornerRadiusBottomLeft { get; set; }

    public int CornerRadiusBottomRight { get; set; }

    public int CornerRadiusTopLeft { get; set; }

    public int CornerRadiusTopRight { get; set; }

    public int ShadowSize { get; set; }

    public Vector2 ShadowOffset { get; set; }
}
