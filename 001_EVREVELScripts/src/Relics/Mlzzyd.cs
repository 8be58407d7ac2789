/*
 * Supports the Mllxnl power for its owner in three ways. Powered attacks from Mlfl-keyword cards
 * tied to the owner gain a flat 7 damage. Each positive change the owner's creature makes to
 * Mllxnl on an enemy heals the owner 2. Each enemy that dies while still holding Mllxnl heals the
 * owner 7. Each heal flashes the relic first.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Relics;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Pools;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using STS2RitsuLib.Content.Keyword;

namespace EVREVEL.Scripts.Relics;

[RegisterRelic(typeof(EvrevelRelicPool))]
public class Mlzzyd : ModRelicTemplate
{
    private const int HealOnApply = 2;
    private const int HealOnDeath = 7;
    private const int DamageBonus = 7;

    public override RelicRarity Rarity => RelicRarity.Event;
    
    protected override IEnumerable<DynamicVar> CanonicalVars => [];
    
    /// <summary>
    /// Adds the Mllxnl power's tip so its description appears next to the relic.
    /// </summary>
    protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
    [
        HoverTipFactory.FromPower<Mllxnl>()
    ];
    
    public override RelicAssetProfile AssetProfile => new(
        IconPath: "res://EVREVEL/ui/relics/mlzzyd.png",
        BigIconPath:"res://EVREVEL/ui/relics/mlzzyd.png",
        PackedIconPath: "res://EVREVEL/ui/relics/mlzzyd.png");

    public override decimal ModifyDamageAdditive(Creature target, decimal amount,
        ValueProp props, Creature? dealer, CardModel? cardSource, CardPlay? cardPlay)
    {
        if (cardSource?.CanonicalKeywords?.Contains(MyKeywords.Mlfl) != true) return 0m;
        if (!props.IsPoweredAttack()) return 0m;
        if (dealer != Owner.Creature && cardSource?.Owner != Owner) return 0m;
        // The bonus does not depend on the amount: a 3-damage hit and a 30-damage hit both gain 7.
        return DamageBonus;
    }
    
    public override async Task AfterPowerAmountChanged(
        PlayerChoiceContext choiceContext, PowerModel power, decimal amount,
        Creature? applier, CardModel? cardSource)
    {
        if (power is Mllxnl 
            && applier == Owner.Creature 
            && power.Owner.Side == CombatSide.Enemy)
        {
            // Only increases heal, so a reduction of the power does nothing here. Each qualifying
            // increase heals 2, so repeated applications heal each time.
            if (amount > 0)
            {
                Flash();
                await CreatureCmd.Heal(Owner.Creature, HealOnApply);
            }
        }
    }

    public override async Task AfterDeath(
        PlayerChoiceContext choiceContext, Creature target,
        bool wasRemovalPrevented, float deathAnimLength)
    {
        // The enemy only has to hold Mllxnl when it dies, and it does not matter who applied the
        // power.
        if (target.Side == CombatSide.Enemy && target.HasPower<Mllxnl>())
        {
            Flash();
            await CreatureCmd.Heal(Owner.Creature, HealOnDeath);
        }
    }
}
