/*
 * A one-cost skill that lets the player pick other cards in hand to exhaust, gaining energy for
 * each one. The pick limit comes from the Cards var, and energy is granted inside the loop as each
 * selected card is exhausted.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.DevConsole.ConsoleCommands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.CardSelection;
using MegaCrit.Sts2.Core.ValueProps;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.GameActions;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Hooks;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using Brinovik.BrinovikCode.Extensions;
using Brinovik.BrinovikCode.Powers;
using MegaCrit.Sts2.Core.Logging;
using Brinovik.BrinovikCode.Cards.Status;

namespace Brinovik.BrinovikCode.Cards.Uncommon;
public class Shock_Therapy : BrinovikCard
{
	public Shock_Therapy() : base(
		energyCost: 1,
		type: CardType.Skill,
		rarity: CardRarity.Uncommon,
		target: TargetType.Self
	){ }
	public override string PortraitPath => CardPortrait("ShockTherapy.png");
	protected override IEnumerable<DynamicVar> CanonicalVars =>
	[
		new CardsVar(2)
	];
	protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
	{
		int maxSelect = this.DynamicVars.Cards.IntValue;
		// Because the minimum is 0, the player may confirm with nothing chosen; the loop then does
		// nothing and no energy is gained. The maximum is 2, or 3 after upgrade.
		var prefs = new CardSelectorPrefs(SelectionScreenPrompt,0,maxSelect);
		// The filter keeps this card itself out of the choices.
		var selected = await CardSelectCmd.FromHand(choiceContext,this.Owner,prefs,c => c != this,this);
		foreach(var card in selected)
		{
			await CardCmd.Exhaust(choiceContext,card);
			// Energy is a fixed 1 per card rather than a var, so exhausting 3 cards gives 3
			// energy.
			await PlayerCmd.GainEnergy(1,this.Owner);
		}
	}
	protected override void OnUpgrade()
	{
		this.DynamicVars.Cards.UpgradeValueBy(1m);
	}
}
