/*
 * Registers nine card keywords, each with an icon, through the attributes on MyKeywords, and
 * exposes each one as a static CardKeyword property. Each property asks the mod registry for the
 * qualified id built from the "EVREVEL" mod id and the same string used in the attribute. The
 * value is looked up again on every read and is never stored. The attribute id and the getter id
 * must stay identical, or the getter will ask the registry for a keyword that was never
 * registered.
 */
using MegaCrit.Sts2.Core.Entities.Cards;
using STS2RitsuLib.Content;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Keywords;

namespace EVREVEL.Scripts.Keywords
{
    [RegisterOwnedCardKeyword("YQTX", IconPath = "res://EVREVEL/ui/powers/mlyq.png")]
    [RegisterOwnedCardKeyword("MLTX", IconPath = "res://EVREVEL/ui/powers/mlml.png")]
    [RegisterOwnedCardKeyword("MLFL", IconPath = "res://EVREVEL/ui/powers/zjgjc.png")]
    [RegisterOwnedCardKeyword("MLCF", IconPath = "res://EVREVEL/ui/powers/mlnl1.png")]
    [RegisterOwnedCardKeyword("MLJX", IconPath = "res://EVREVEL/ui/powers/mlfzjn.png")]
    [RegisterOwnedCardKeyword("MLZJLX", IconPath = "res://EVREVEL/ui/powers/mllxnl.png")]
    [RegisterOwnedCardKeyword("CSPY", IconPath = "res://EVREVEL/ui/powers/csedxtpower.png")]
    [RegisterOwnedCardKeyword("CSZZ_MODIFIED", IconPath = "res://EVREVEL/ui/powers/cszzpower.png")]
    [RegisterOwnedCardKeyword("COUNTER", IconPath = "res://EVREVEL/ui/powers/mlyqfj.png")]

    public class MyKeywords
    {
        /// <summary>
        /// Resolves the keyword on each access, so callers always get whatever the registry
        /// currently maps "EVREVEL"/"YQTX" to.
        /// </summary>
        public static CardKeyword Yqtx
        {
            get => ModContentRegistry.GetQualifiedKeywordId("EVREVEL", "YQTX").GetModKeywordCardKeyword();
        }
        
        public static CardKeyword Mltx
        {
            get => ModContentRegistry.GetQualifiedKeywordId("EVREVEL", "MLTX").GetModKeywordCardKeyword();
        }
        
        public static CardKeyword Mlfl
        {
            get => ModContentRegistry.GetQualifiedKeywordId("EVREVEL", "MLFL").GetModKeywordCardKeyword();
        }
        
        public static CardKeyword Mlcf
        {
            get => ModContentRegistry.GetQualifiedKeywordId("EVREVEL", "MLCF").GetModKeywordCardKeyword();
        }

        public static CardKeyword MlJx
        {
            get => ModContentRegistry.GetQualifiedKeywordId("EVREVEL", "MLJX").GetModKeywordCardKeyword();
        }
        
        public static CardKeyword Mlzjlx
        {
            get => ModContentRegistry.GetQualifiedKeywordId("EVREVEL", "MLZJLX").GetModKeywordCardKeyword();
        }
        
        public static CardKeyword Cspy
        {
            get => ModContentRegistry.GetQualifiedKeywordId("EVREVEL", "CSPY").GetModKeywordCardKeyword();
        }
        
        /// <summary>
        /// The property name drops the underscore, but the registry id keeps it, exactly as written
        /// in the attribute: "CSZZ_MODIFIED".
        /// </summary>
        public static CardKeyword Cszzmodified
        {
            get => ModContentRegistry.GetQualifiedKeywordId("EVREVEL", "CSZZ_MODIFIED").GetModKeywordCardKeyword();
        }
        
        public static CardKeyword Counter
        {
            get => ModContentRegistry.GetQualifiedKeywordId("EVREVEL", "COUNTER").GetModKeywordCardKeyword();
        }
    }
}
