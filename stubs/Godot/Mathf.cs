// Stand-in for the Godot engine: Mathf, the maths helpers the mods call.
namespace Godot;

public static class Mathf
{
    public static int Min(int a, int b) => Math.Min(a, b);

    public static float Min(float a, float b) => Math.Min(a, b);

    public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);

    // Linear volume to decibels: 1 is 0 dB, 0.5 is about -6 dB.
    public static float LinearToDb(float linear) => 20f * MathF.Log10(linear);
}
