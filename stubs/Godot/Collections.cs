// Stand-in for the Godot engine: Godot.Collections arrays (a node's children, and a name used by aliases).
using System.Collections;

namespace Godot.Collections;

// Named only by `using Array = Godot.Collections.Array;` lines.
public class Array
{
}

public class Array<T> : IEnumerable<T>
{
    private readonly List<T> _items;

    internal Array(IEnumerable<T> items) => _items = new List<T>(items);

    public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
