// Stand-in for the Godot engine: GodotObject (validity, deferred calls) and Callable.
using System.Reflection;

namespace Godot;

public class GodotObject
{
    // Set by Node.QueueFree; a freed object is no longer valid.
    internal bool IsFreed { get; set; }

    public static bool IsInstanceValid(GodotObject? instance) => instance != null && !instance.IsFreed;

    // There are no idle frames here, so the named method is called at once.
    public void CallDeferred(string method, params object[] args)
    {
        var target = GetType()
            .GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            .FirstOrDefault(m => m.Name == method && m.GetParameters().Length == args.Length);
        if (target == null)
        {
            GD.PushError($"CallDeferred: method '{method}' not found on {GetType().Name}.");
            return;
        }

        target.Invoke(this, BindingFlags.DoNotWrapExceptions, null, args, null);
    }
}

public readonly struct Callable
{
    private readonly Action? _action;

    private Callable(Action action) => _action = action;

    public static Callable From(Action action) => new(action);

    internal void Invoke() => _action?.Invoke();
}
