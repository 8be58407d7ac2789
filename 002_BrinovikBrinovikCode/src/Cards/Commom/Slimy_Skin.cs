/*
 * Defines a zero-cost skill that grants energy and then puts a clone of itself into the owner's
 * discard pile.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Powers;
using Brinovik.BrinovikCode.Cards.Token;
using Brinovik.BrinovikCode.Powers;


namespace Brinovik.BrinovikCode.Cards.Commom
{
	/// <summary>
	/// 黏滑 Slimy_Skin
	/// 0费
	/// 获得1费，生成1张本卡牌的副本进入弃牌堆
	/// </summary>
	public sealed class Slimy_Skin : BrinovikCard
	{
		public override string PortraitPath => CardPortrait("SlimySkin.png");
		protected override IEnumerable<DynamicVar> CanonicalVars => new[] { new EnergyVar(1) };
		protected override IEnumerable<IHoverTip> ExtraHoverTips => new List<IHoverTip>
		{
			EnergyHoverTip,
		};

		public Slimy_Skin() : base(0, CardType.Skill, CardRarity.Common, TargetType.Self)
		{
		}

		protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
		{
			await PlayerCmd.GainEnergy(DynamicVars.Energy.IntValue, Owner);
			// Each play adds one more copy to the discard pile, so repeated plays keep adding
			// copies during the combat.
			var card = CreateClone();
			var addResult = await CardPileCmd.AddGeneratedCardToCombat(card, PileType.Discard, Owner);
			// Unlike Sex_Chakra and Poor_Birth_Canal, no Cmd.Wait follows the preview, so the play
			// ends right after it.
			CardCmd.PreviewCardPileAdd(addResult, 2.2f);
		}
		protected override void OnUpgrade()
		{
			// Upgrading raises the gain from 1 to 2 energy, which is all net gain at zero cost.
			DynamicVars.Energy.UpgradeValueBy(1m);
		}
	}
}
