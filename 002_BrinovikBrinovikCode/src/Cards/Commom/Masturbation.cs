/*
 * Defines a one-cost skill that lets the owner pick status cards from the draw pile and turns each
 * pick into a Tingle. When this card is upgraded, those Tingles are upgraded too. Only the draw
 * pile is searched, so status cards in the hand or discard pile are left alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.CardSelection;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using Brinovik.BrinovikCode.Cards.Token;
using Array = Godot.Collections.Array;

namespace Brinovik.BrinovikCode.Cards.Commom
{
	/// <summary>
	/// 自慰
	/// 结算：从抽牌堆选择至多5张状态牌变成沉浸状态
	/// 若升级，则生成的沉浸状态也会升级
	/// </summary>
	public class Masturbation : BrinovikCard
	{
		public override string PortraitPath => CardPortrait("Masturbation.png");

		protected override IEnumerable<IHoverTip> ExtraHoverTips => new List<IHoverTip>
		{
			HoverTipFactory.FromCard<Tingle>()
		};
		protected override IEnumerable<DynamicVar> CanonicalVars => new[] { new CardsVar(5) };

		public Masturbation() : base(1, CardType.Skill, CardRarity.Common, TargetType.Self)
		{
		}
		protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
		{
			// 从抽牌堆选择5张状态牌
			var drawPile = PileType.Draw.GetPile(Owner);
			var statusCards = drawPile.Cards.Where(c => c.Type == CardType.Status).ToList();
			
			// 如果没有状态牌，直接返回
			if (statusCards.Count == 0)
				return;
			
			// 选择数量（最多选择5张，如果状态牌不足5张则选全部）
			var selectCount = Math.Min(DynamicVars.Cards.IntValue, statusCards.Count);
			
			// 创建卡牌选择器
			var prefs = new CardSelectorPrefs(CardSelectorPrefs.TransformSelectionPrompt, selectCount);
			
			// 弹出选择界面
			var selectedCards = (await CardSelectCmd.FromSimpleGrid(choiceContext, statusCards, Owner, prefs)).ToList();
			
			// 对每张选中的卡牌执行变形
			foreach (var card in selectedCards)
			{
				// 变形为沉浸状态
				var transformResult = await CardCmd.TransformTo<Tingle>(card);
				
				// 如果升级，升级生成的沉浸状态
				if (IsUpgraded && transformResult.HasValue)
				{
					CardCmd.Upgrade(transformResult.Value.cardAdded);
				}
			}
		}
		
		/// <summary>
		/// Left empty because the upgrade effect is read through IsUpgraded during OnPlay rather
		/// than by changing a variable.
		/// </summary>
		protected override void OnUpgrade()
		{
		}
	}
}
