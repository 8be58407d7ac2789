/*
 * Defines a one-cost skill that returns one chosen card from the owner's exhaust pile to the hand,
 * leaving out any card that shares this card's Id.
 */
using System.Linq;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.CardSelection;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using Brinovik.BrinovikCode.Cards.Token;


namespace Brinovik.BrinovikCode.Cards.Commom
{
	public sealed class Repair_Of_The_Corpse_Bone : BrinovikCard
	{
		public override string PortraitPath => CardPortrait("RepairOfTheCorpseBone.png");
		
		public Repair_Of_The_Corpse_Bone() : base(1, CardType.Skill, CardRarity.Common, TargetType.Self)
		{
		}
		
		protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
		{
			var prefs = new CardSelectorPrefs(SelectionScreenPrompt, 1);
			// Get exhausted cards other than copies of this card.
			var pile = PileType.Exhaust.GetPile(Owner);
			var eligibleCards = pile.Cards.Where(c => c.Id != Id).ToList();
			
			// If the selection yields nothing, FirstOrDefault gives null and the play ends with no
			// card moved.
			var card = (await CardSelectCmd.FromSimpleGrid(choiceContext, eligibleCards, Owner, prefs)).FirstOrDefault();
			
			if (card != null)
			{
				// Moves the selected card object itself rather than creating a new one.
				await CardPileCmd.Add(card, PileType.Hand);
			}
		}
		
		protected override void OnUpgrade()
		{
			// Upgrading lowers the cost from 1 to 0.
			EnergyCost.UpgradeBy(-1);
		}
	}
}
