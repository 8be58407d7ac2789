// Stand-in for the Godot engine: Tween, which completes at once (properties set, callbacks run).
using System.Globalization;
using System.Reflection;

namespace Godot;

public class Tween
{
    public enum EaseType
    {
        Out = 1,
    }

    public enum TransitionType
    {
        Cubic = 7,
    }

    // The tween has already finished, so a handler runs as soon as it is added.
    public event Action? Finished
    {
        add => value?.Invoke();
        remove { }
    }

    public Tween SetParallel(bool parallel = true) => this;

    public Tween SetEase(EaseType ease) => this;

    public Tween SetTrans(TransitionType trans) => this;

    public Tween TweenInterval(double time) => this;

    public Tween TweenCallback(Callable callback)
    {
        callback.Invoke();
        return this;
    }

    // Sets the final value at once. The property is a Godot path such as "color:a" or
    // "global_position:x": snake_case names of the C# properties, ':' reaching into a field.
    public Tween TweenProperty(GodotObject @object, string property, object finalVal, double duration)
    {
        if (!TrySet(@object, property.Split(':'), 0, finalVal))
        {
            GD.PushError($"TweenProperty: {@object.GetType().Name} has no property '{property}'.");
        }
        return this;
    }

    // Sets names[index..] on target; a struct target is a box, which the caller stores back.
    private static bool TrySet(object target, string[] names, int index, object value)
    {
        var name = string.Concat(names[index].Split('_').Select(p => p.Length == 0 ? p : char.ToUpperInvariant(p[0]) + p[1..]));
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public;
        var property = target.GetType().GetProperty(name, flags);
        var field = property == null ? target.GetType().GetField(name, flags) : null;
        var type = property?.PropertyType ?? field?.FieldType;
        if (type == null)
        {
            return false;
        }

        object? newValue;
        if (index == names.Length - 1)
        {
            newValue = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
        else
        {
            newValue = property != null ? property.GetValue(target) : field!.GetValue(target);
            if (newValue == null || !TrySet(newValue, names, index + 1, value))
            {
                return false;
            }
        }

        if (property != null)
        {
            property.SetValue(target, newValue);
        }
        else
        {
            field!.SetValue(target, newValue);
        }
        return true;
    }
}
