// Stand-in for the host game: namespaces the mods import that hold no type they use.
namespace MegaCrit.Sts2.Core.Nodes.Screens.MainMenu { internal static class NamespacePlaceholder; }
