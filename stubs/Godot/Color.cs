// Stand-in for the Godot engine: Color (float channels, hex parsing) and Colors.
namespace Godot;

public struct Color
{
    public float R;
    public float G;
    public float B;
    public float A;

    public Color(float r, float g, float b, float a = 1f)
    {
        R = r;
        G = g;
        B = b;
        A = a;
    }

    // "rrggbb" or "rrggbbaa", with or without a leading '#'.
    public Color(string code)
    {
        var hex = code.StartsWith('#') ? code[1..] : code;
        if ((hex.Length != 6 && hex.Length != 8) || !hex.All(Uri.IsHexDigit))
        {
            throw new ArgumentOutOfRangeException(nameof(code), code, "Expected a colour like \"#rrggbb\" or \"#rrggbbaa\".");
        }

        R = Channel(hex, 0);
        G = Channel(hex, 2);
        B = Channel(hex, 4);
        A = hex.Length == 8 ? Channel(hex, 6) : 1f;
    }

    private static float Channel(string hex, int at) => Convert.ToInt32(hex.Substring(at, 2), 16) / 255f;
}

public static class Colors
{
    public static Color White => new(1f, 1f, 1f);
}
