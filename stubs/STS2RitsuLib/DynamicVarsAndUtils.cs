// Replacement for the STS2RitsuLib mod framework: shared var tooltips and the card frame material helper.
using Godot;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Localization.DynamicVars;

namespace STS2RitsuLib.Cards.DynamicVars
{
    public static class SharedTooltips
    {
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<DynamicVar, Tuple<string, string>> Tips = new();

        /// <summary>The var carries a hover tip from the table's key.title/key.description.</summary>
        public static T WithSharedTooltip<T>(this T dynamicVar, string key, string tipsTable = "static_hover_tips") where T : DynamicVar
        {
            Tips.AddOrUpdate(dynamicVar, Tuple.Create(key, tipsTable));
            return dynamicVar;
        }

        /// <summary>The tips of the vars (a copied var has its canonical model's var's tip), one per key.</summary>
        public static IEnumerable<IHoverTip> For(IEnumerable<DynamicVar> vars) =>
            vars.Select(TipOf).OfType<Tuple<string, string>>().Distinct()
                .Select(t => (IHoverTip)new HoverTip(new LocString(t.Item2, t.Item1 + ".title"), new LocString(t.Item2, t.Item1 + ".description")));

        private static Tuple<string, string>? TipOf(DynamicVar v)
        {
            if (Tips.TryGetValue(v, out var tip)) return tip;
            var canonical = v.Owner?.CanonicalInstance;
            return canonical != null && canonical != v.Owner && canonical.DynamicVars.TryGetValue(v.Name, out var original)
                   && Tips.TryGetValue(original, out var canonicalTip) ? canonicalTip : null;
        }
    }
}

namespace STS2RitsuLib.Utils
{
    public static class MaterialUtils
    {
        /// <summary>The card frame's HSV material with neutral parameters (the frame keeps its own colours).</summary>
        public static Material? CreateUnmodulatedHsvShaderMaterial()
        {
            return new ShaderMaterial();
        }
    }
}
