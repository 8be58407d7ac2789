/*
 * A rare two-cost power card that, after the cast animation, applies 1 stack of Wish_Stars_Power
 * to its owner's creature, with the owner as source.
 */
using System.Threading.Tasks;
using Brinovik.BrinovikCode.Powers;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.ValueProps;

namespace Brinovik.BrinovikCode.Cards.Rare;
public class Wish_Stars:BrinovikCard
{
    //名字    费用  类型     稀有度    目标
	public Wish_Stars():base(2,CardType.Power,CardRarity.Rare,TargetType.Self)
    {
    }
    


    public override string PortraitPath => CardPortrait("WishStars.png");
    
    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        await CreatureCmd.TriggerAnim(Owner.Creature, "Cast", Owner.Character.CastAnimDelay);
        // The amount is fixed at 1 and does not change on upgrade.
        await PowerCmd.Apply<Wish_Stars_Power>(choiceContext,
            Owner.Creature, 
            1,   
            Owner.Creature, 
            this);
    }
    protected override void OnUpgrade()
    {
        // The upgrade only lowers the energy cost, from 2 to 1.
        EnergyCost.UpgradeBy(-1);
    }
}
