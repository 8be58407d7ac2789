// Stand-in for the Godot engine: GD, ResourceLoader and FileAccess; there are no resource files, so nothing loads.
namespace Godot;

public static class GD
{
    public static T? Load<T>(string path) where T : class => null;

    public static void Print(params object[] what) => Console.WriteLine(string.Concat(what));

    public static void PrintErr(params object[] what) => Console.Error.WriteLine(string.Concat(what));

    public static void PushWarning(params object[] what) => Console.Error.WriteLine("WARNING: " + string.Concat(what));

    public static void PushError(params object[] what) => Console.Error.WriteLine("ERROR: " + string.Concat(what));
}

public static class ResourceLoader
{
    public static T? Load<T>(string path) where T : class => null;

    public static bool Exists(string path) => false;
}

// Named only by `using FileAccess = Godot.FileAccess;` lines.
public class FileAccess
{
}
