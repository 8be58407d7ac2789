// Stand-in for the Godot engine: placeholder so the namespace exists.
namespace Godot { internal static class NamespacePlaceholder; }
