/*
 * A zero-cost token skill that gives its owner energy, draws cards and then takes itself out of
 * the combat. It grants 1 energy and draws 1 card, and upgrading raises both to 2. It also carries
 * the VirtualImage keyword and shows the energy hover tip.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using BaseLib.Abstracts;
using BaseLib.Utils;
using System.Threading.Tasks;
using System.Collections.Generic;
using MegaCrit.Sts2.Core.HoverTips;
using Brinovik.BrinovikCode.Extensions;
namespace Brinovik.BrinovikCode.Cards.Token;

public class AaccelerationBaiSema() : BrinovikTokenCard(
    energyCost: 0,
    type: CardType.Skill,
    rarity: CardRarity.Token,
    target: TargetType.Self
)
{

    public override string PortraitPath => CardPortrait("AaccelerationBaiSema.png");
    public override IEnumerable<CardKeyword> CanonicalKeywords => [BrinovikKeyword.VirtualImage];
	protected override IEnumerable<DynamicVar> CanonicalVars =>
	[
        new EnergyVar(1),
        new CardsVar(1)
    ];
    protected override IEnumerable<IHoverTip> ExtraHoverTips => [
        EnergyHoverTip
    ];


	protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // Energy is granted before the draw, and both amounts come from the dynamic vars declared
        // above.
        await PlayerCmd.GainEnergy(this.DynamicVars.Energy.IntValue, this.Owner);
        await CardPileCmd.Draw(choiceContext, this.DynamicVars.Cards.BaseValue,this.Owner);
        // This runs only after the energy gain and the draw have both finished, and it removes
        // this card from the combat.
        await CardPileCmd.RemoveFromCombat(this);
    }
	protected override void OnUpgrade()
    {
        DynamicVars.Energy.UpgradeValueBy(1m);
        DynamicVars.Cards.UpgradeValueBy(1m);
    }

}
