// Replacement for the BaseLib mod framework: namespaces the mod imports that hold nothing it uses.
namespace BaseLib.Extensions { internal static class NamespacePlaceholder; }
