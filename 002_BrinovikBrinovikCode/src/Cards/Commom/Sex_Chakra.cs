/*
 * Defines a one-cost skill that adds two newly created Estrus cards to the owner's draw pile and
 * then grants energy, 3 by default.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using Brinovik.BrinovikCode.Cards.Status;

namespace Brinovik.BrinovikCode.Cards.Commom
{
	public class Sex_Chakra : BrinovikCard
	{
		public Sex_Chakra() : base(1, CardType.Skill, CardRarity.Common, TargetType.Self)
		{
		}
		
		public override string PortraitPath => CardPortrait("SexChakra.png");
		protected override IEnumerable<DynamicVar> CanonicalVars => new[] { new EnergyVar(3) };
		protected override IEnumerable<IHoverTip> ExtraHoverTips => new List<IHoverTip>
		{
			EnergyHoverTip,
			HoverTipFactory.FromCard<Estrus>()
		};
		protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
		{
			// 生成两张快感卡牌
			List<CardModel> estrusList = new List<CardModel>();
			// Both Estrus cards are built first and added in a single AddGeneratedCardsToCombat
			// call, so one preview covers both.
			for (int i = 0; i < 2; i++)
			{
				estrusList.Add(CombatState.CreateCard<Estrus>(Owner));
			}
			var addResult = await CardPileCmd.AddGeneratedCardsToCombat(estrusList,PileType.Draw, Owner);
			
			CardCmd.PreviewCardPileAdd(addResult);
			await Cmd.Wait(0.5f);
			
			// Energy is granted after the pause. At a cost of 1 the net gain is 2 energy, or 3
			// once upgraded.
			await PlayerCmd.GainEnergy(DynamicVars.Energy.IntValue, Owner);
		}
		protected override void OnUpgrade()
		{
			// Upgrading gives 4 energy and adds Retain, so the card can be held in hand across
			// turns.
			DynamicVars.Energy.UpgradeValueBy(1m);
			AddKeyword(CardKeyword.Retain);
		}
	}
}
