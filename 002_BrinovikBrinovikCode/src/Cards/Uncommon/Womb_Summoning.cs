/*
 * Draws until the owner's hand reaches a target size, then places two generated Estrus cards on
 * top of the draw pile and previews them being added. The target is 7, or 9 after upgrade.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using Brinovik.BrinovikCode.Extensions;
using System.Linq;
using Brinovik.BrinovikCode.Cards.Status;

namespace Brinovik.BrinovikCode.Cards.Uncommon;
public class Womb_Summoning : BrinovikCard
{
	public Womb_Summoning() : base(
		energyCost: 1,
		type: CardType.Skill,
		rarity: CardRarity.Uncommon,
		target: TargetType.Self
	){ }
	public override string PortraitPath => CardPortrait("WombSummoning.png");
	protected override IEnumerable<DynamicVar> CanonicalVars =>
	[
		new CardsVar(7)
	];

	protected override IEnumerable<IHoverTip> ExtraHoverTips=>new List<IHoverTip>()
	{
		HoverTipFactory.FromCard<Estrus>()
	};

	protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
	{
		var targetHandSize=this.DynamicVars.Cards.IntValue;
		var currentHandSize=this.Owner.PlayerCombatState.Hand.Cards.Count;
		// The result is clamped at zero so a full hand never gives a negative draw. With a target
		// of 7, a hand of 4 draws 3, and a hand of 8 draws none.
		int cardsToDraw = Math.Max(0,targetHandSize-currentHandSize);
		if (cardsToDraw>0)
		{
			await CardPileCmd.Draw(choiceContext,(decimal)cardsToDraw,this.Owner);
		}
		var estrusList = new List<CardModel>();
		// The two Estrus cards are a fixed count, not taken from a var. They are added after the
		// draw, so this play never draws them.
		for(int i = 0; i < 2; i++)
		{
			estrusList.Add(this.CombatState.CreateCard<Estrus>(this.Owner));
		}
		var result=await CardPileCmd.AddGeneratedCardsToCombat(
			estrusList,
			PileType.Draw,
			this.Owner,
			position: CardPilePosition.Top);
		CardCmd.PreviewCardPileAdd(result);
	}
	protected override void OnUpgrade()
	{
		this.DynamicVars.Cards.UpgradeValueBy(2m);
	}
}
