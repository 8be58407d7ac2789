/*
 * Defines a three-cost skill that puts a newly generated Fresh_Familiar into the owner's draw pile
 * and then takes energy away.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.ValueProps;
using Brinovik.BrinovikCode.Cards.Token;

namespace Brinovik.BrinovikCode.Cards.Commom
{
	public class Poor_Birth_Canal : BrinovikCard
	{
		public override string PortraitPath => CardPortrait("PoorBirthCanal.png");
		protected override IEnumerable<IHoverTip> ExtraHoverTips => new List<IHoverTip>
		{
			EnergyHoverTip,
			HoverTipFactory.FromCard<Fresh_Familiar>()
		};

		public Poor_Birth_Canal() : base(3, CardType.Skill, CardRarity.Common, TargetType.Self)
		{
		}

		protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
		{
			// The card is created for this combat and goes to the draw pile rather than the hand,
			// so it only arrives through later draws.
			var card = CombatState.CreateCard<Fresh_Familiar>(Owner);
			var addResult = await CardPileCmd.AddGeneratedCardToCombat(card, PileType.Draw, Owner);
			CardCmd.PreviewCardPileAdd(addResult);
			// The half-second pause lets the pile-add preview play before the energy loss
			// resolves.
			await Cmd.Wait(0.5f);
			// The energy loss comes last, so it does not affect the card creation above.
			await PlayerCmd.LoseEnergy(999999, Owner);
		}
		protected override void OnUpgrade()
		{
			// Lowers the cost from 3 to 2; the effect itself does not change.
			EnergyCost.UpgradeBy(-1);
		}
	}
}
