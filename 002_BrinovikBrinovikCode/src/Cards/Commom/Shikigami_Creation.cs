/*
 * Defines a one-cost skill that creates a Shikigami_Of_Brinovik for this combat and puts it
 * straight into the owner's hand.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using Brinovik.BrinovikCode.Cards.Token;


namespace Brinovik.BrinovikCode.Cards.Commom
{
	public class Shikigami_Creation: BrinovikCard
	{
		public override string PortraitPath => CardPortrait("ShikigamiCreation.png");
		
		protected override IEnumerable<IHoverTip> ExtraHoverTips => new List<IHoverTip>
		{
			HoverTipFactory.FromCard<Shikigami_Of_Brinovik>()
		};
		
		public Shikigami_Creation() : base(1, CardType.Skill, CardRarity.Common, TargetType.Self)
		{
		}
		
		protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
		{
			// The Shikigami_Of_Brinovik card is upgraded before it is added, so it reaches the hand
			// already upgraded.
			var shikigami = CombatState.CreateCard<Shikigami_Of_Brinovik>(Owner);
			
			// This class has no OnUpgrade override, so upgrading changes none of its own numbers.
			// IsUpgraded is read here only to decide whether the created card is upgraded.
			if (IsUpgraded)
			{
				CardCmd.Upgrade(new []{ shikigami });
			}
			await CardPileCmd.AddGeneratedCardToCombat(shikigami, PileType.Hand, Owner);
		}
	}
}
