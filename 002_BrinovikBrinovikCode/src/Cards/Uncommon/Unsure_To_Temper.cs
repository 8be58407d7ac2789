/*
 * A one-cost skill that gains energy and carries the Exhaust keyword. Playing it gains 2 energy,
 * for a net gain of 1, and after upgrade it gains 3, for a net gain of 2.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.CardSelection;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Logging;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using Brinovik.BrinovikCode.Extensions;
using Brinovik.BrinovikCode.Powers;

namespace Brinovik.BrinovikCode.Cards.Uncommon;
public class Unsure_To_Temper : BrinovikCard
{
	public Unsure_To_Temper() : base(
		energyCost: 1,
		type: CardType.Skill,
		rarity: CardRarity.Uncommon,
		target: TargetType.Self
	){ }
	public override string PortraitPath => CardPortrait("UnsureToTemper.png");

	protected override IEnumerable<DynamicVar> CanonicalVars =>
	[
		new EnergyVar(2)
	];

	/// <summary>
	/// Exhaust is applied through the keyword list; OnPlay itself only grants energy.
	/// </summary>
	public override IEnumerable<CardKeyword> CanonicalKeywords=>new CardKeyword[]
	{
		CardKeyword.Exhaust
	};
	protected override IEnumerable<IHoverTip> ExtraHoverTips=>new List<IHoverTip>()
	{
		EnergyHoverTip
	};

	protected override async Task OnPlay(PlayerChoiceContext choiceContext,CardPlay cardPlay)
	{
		await PlayerCmd.GainEnergy(this.DynamicVars.Energy.IntValue,this.Owner);
	}
	protected override void OnUpgrade()
	{
		// Upgrading raises only the energy var; the cost stays at 1.
		this.DynamicVars.Energy.UpgradeValueBy(1m);
	}
}
