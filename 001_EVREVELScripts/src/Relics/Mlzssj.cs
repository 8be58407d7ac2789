/*
 * Gives powered attacks made with Cspy-keyword cards a damage bonus equal to half the hit's
 * amount, but only when the relic's owner deals the hit or owns the card.
 */
using System.Linq;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Relics;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Powers;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using STS2RitsuLib.Content.Keyword;
using EVREVEL.Scripts.Pools;

namespace EVREVEL.Scripts.Relics;

[RegisterRelic(typeof(EvrevelRelicPool))]
public class Mlzssj : ModRelicTemplate
{
    private static readonly decimal DamageBonusPercent = 0.5m;
    
    public override RelicRarity Rarity => RelicRarity.Event;
    
    public override RelicAssetProfile AssetProfile => new(
        IconPath: "res://EVREVEL/ui/relics/mlzssj.png",
        BigIconPath:"res://EVREVEL/ui/relics/mlzssj.png",
        PackedIconPath: "res://EVREVEL/ui/relics/mlzssj.png");
    
    public override decimal ModifyDamageAdditive(Creature target, decimal amount,
        ValueProp props, Creature? dealer, CardModel? cardSource, CardPlay? cardPlay)
    {
        // The check reads the card's canonical keywords, so a null card or a null keyword set
        // gives no bonus.
        if (cardSource?.CanonicalKeywords?.Contains(MyKeywords.Cspy) != true) return 0m;
        if (!props.IsPoweredAttack()) return 0m;
        // The bonus is skipped only when both tests fail: the dealer is not the owner's creature
        // and the card is not the owner's.
        if (dealer != Owner.Creature && cardSource?.Owner != Owner) return 0m;
        // For an amount of 12 this returns 6.
        return amount * DamageBonusPercent;
    }
}
