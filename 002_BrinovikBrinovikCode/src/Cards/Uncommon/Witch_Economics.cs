/*
 * Exhausts the first card of the owner's draw pile and gains energy equal to that card's resolved
 * cost, doubled when this card is upgraded.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using Brinovik.BrinovikCode.Extensions;
using Brinovik.BrinovikCode.Powers;
using System.Linq;

namespace Brinovik.BrinovikCode.Cards.Uncommon;
public class Witch_Economics : BrinovikCard
{
	public Witch_Economics() : base(
		energyCost: 0,
		type: CardType.Skill,
		rarity: CardRarity.Uncommon,
		target: TargetType.Self
	){ }
	public override string PortraitPath => CardPortrait("WitchEconomics.png");
	protected override IEnumerable<DynamicVar> CanonicalVars => Array.Empty<DynamicVar>();
	protected override async Task OnPlay(PlayerChoiceContext choiceContext,CardPlay cardPlay)
	{
		var drawPile=PileType.Draw.GetPile(this.Owner);
		var topCard=drawPile.Cards.FirstOrDefault();
		// An empty draw pile ends the play with no effect.
		if (topCard==null) return;
		await CardCmd.Exhaust(choiceContext,topCard);
		// The cost is read after the card is exhausted. A 2-cost card gives 2 energy, or 4 if
		// upgraded, while a cost of zero or less gives nothing.
		int energyGain = topCard.EnergyCost.GetResolved();
		if (this.IsUpgraded)
		{
			energyGain*=2;
		}
		if (energyGain>0)
		{
			await PlayerCmd.GainEnergy((decimal)energyGain,this.Owner);
		}
	}
	/// <summary>
	/// This is empty because the upgrade effect is checked through IsUpgraded in OnPlay.
	/// </summary>
	protected override void OnUpgrade()
	{
	}
}
