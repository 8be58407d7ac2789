// Replacement for the STS2RitsuLib mod framework: placeholder so the project builds before its members come in.
namespace STS2RitsuLib { internal static class NamespacePlaceholder; }
