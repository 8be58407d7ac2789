// Stand-in for the Godot engine: Node, the scene tree made of plain C# objects.
namespace Godot;

public class Node : GodotObject
{
    public enum InternalMode
    {
        Disabled = 0,
    }

    private readonly List<Node> _children = new();
    private Node? _parent;
    private bool _isReady;

    public string Name { get; set; } = "";

    // Called once, the first time the node enters the tree (children before their parent).
    public virtual void _Ready() { }

    // No frames run here, so nothing calls this.
    public virtual void _Process(double delta) { }

    // No frames run here, so there is no processing to switch on or off.
    public void SetProcess(bool enable) { }

    // A nameless child is named after its class; a name a sibling already has gets a number.
    public void AddChild(Node node, bool forceReadableName = false, InternalMode @internal = InternalMode.Disabled)
    {
        if (node._parent != null)
        {
            GD.PushError($"AddChild: '{node.Name}' already has a parent '{node._parent.Name}'.");
            return;
        }
        if (node == this || node.IsAncestorOf(this))
        {
            GD.PushError($"AddChild: '{node.Name}' cannot be added under itself.");
            return;
        }

        node.Name = UniqueChildName(node.Name.Length > 0 ? node.Name : node.GetType().Name);
        node._parent = this;
        _children.Add(node);
        if (IsInsideTree())
        {
            node.PropagateReady();
        }
    }

    public void RemoveChild(Node node)
    {
        if (node._parent != this)
        {
            GD.PushError($"RemoveChild: '{node.Name}' is not a child of '{Name}'.");
            return;
        }

        _children.Remove(node);
        node._parent = null;
    }

    public Godot.Collections.Array<Node> GetChildren(bool includeInternal = false) => new(_children);

    public Node? GetParent() => _parent;

    public T GetParent<T>() where T : class => (T)(object)_parent!;

    // Like Godot, a missing node reports an error and gives null; a node of another type throws.
    public T GetNode<T>(string path) where T : class
    {
        var node = FindByPath(path);
        if (node == null)
        {
            GD.PushError($"GetNode: node not found: \"{path}\" (relative to \"{Name}\").");
        }
        return (T)(object)node!;
    }

    public T? GetNodeOrNull<T>(string path) where T : class => FindByPath(path) as T;

    // Matches the exact name, depth first. Every node counts as owned: there are no scenes here.
    public Node? FindChild(string pattern, bool recursive = true, bool owned = true)
    {
        foreach (var child in _children)
        {
            if (child.Name == pattern)
            {
                return child;
            }
            if (recursive && child.FindChild(pattern, true, owned) is { } found)
            {
                return found;
            }
        }
        return null;
    }

    public bool IsInsideTree()
    {
        var top = this;
        while (top._parent != null)
        {
            top = top._parent;
        }
        return top == Engine.Tree.Root;
    }

    // The nearest viewport at or above this node, or null outside any viewport.
    public Viewport? GetViewport()
    {
        for (var node = this; node != null; node = node._parent)
        {
            if (node is Viewport viewport)
            {
                return viewport;
            }
        }
        return null;
    }

    public Tween CreateTween() => new();

    // Frees at once: the node leaves its parent, and it and its children are no longer valid.
    public void QueueFree()
    {
        _parent?.RemoveChild(this);
        MarkFreed();
    }

    // Path segments are child names separated by '/'; "%Name" finds a descendant of that name.
    private Node? FindByPath(string path)
    {
        Node? node = this;
        foreach (var segment in path.Split('/', StringSplitOptions.RemoveEmptyEntries))
        {
            node = segment.StartsWith('%')
                ? node.FindChild(segment[1..])
                : node._children.FirstOrDefault(c => c.Name == segment);
            if (node == null)
            {
                return null;
            }
        }
        return node == this ? null : node;
    }

    private string UniqueChildName(string name)
    {
        if (_children.All(c => c.Name != name))
        {
            return name;
        }

        var number = 2;
        while (_children.Any(c => c.Name == name + number))
        {
            number++;
        }
        return name + number;
    }

    private bool IsAncestorOf(Node node)
    {
        for (var up = node._parent; up != null; up = up._parent)
        {
            if (up == this)
            {
                return true;
            }
        }
        return false;
    }

    private void PropagateReady()
    {
        foreach (var child in _children.ToArray())
        {
            if (child._parent == this)
            {
                child.PropagateReady();
            }
        }
        if (!_isReady)
        {
            _isReady = true;
            _Ready();
        }
    }

    private void MarkFreed()
    {
        IsFreed = true;
        foreach (var child in _children)
        {
            child.MarkFreed();
        }
    }
}
