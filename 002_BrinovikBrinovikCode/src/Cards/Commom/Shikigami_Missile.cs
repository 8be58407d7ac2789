/*
 * Defines a one-cost attack that makes the owner exhaust one card from hand and then strikes the
 * chosen enemy. It adds extra strikes when the exhausted card is a Shikigami_Of_Brinovik. The
 * HitCount variable sets how many extra strikes follow, and OnUpgrade raises it. The total is one
 * hit without a Shikigami and 1 + HitCount hits with one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Godot;
using MegaCrit.Sts2.Core.CardSelection;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.ValueProps;
using Brinovik.BrinovikCode.Cards.Status;
using Brinovik.BrinovikCode.Cards.Token;
using Brinovik.BrinovikCode.Extensions;

namespace Brinovik.BrinovikCode.Cards.Commom
{
	/// <summary>
	/// The played card exhausts one card from hand and hits harder when that card is a
	/// Shikigami_Of_Brinovik.
	/// </summary>
	public class Shikigami_Missile : BrinovikCard
	{
		public override string PortraitPath => CardPortrait("ShikigamiMissile.png");
		
		protected override IEnumerable<DynamicVar> CanonicalVars => new DynamicVar[]
		{
			new DamageVar(10, DamageProps.attack),
			new("HitCount", 1)
		};
		
		protected override IEnumerable<IHoverTip> ExtraHoverTips => new List<IHoverTip>
		{
			HoverTipFactory.FromKeyword(CardKeyword.Exhaust),
			HoverTipFactory.FromCard<Shikigami_Of_Brinovik>()
		};
		
		public Shikigami_Missile() : base(1, CardType.Attack, CardRarity.Common, TargetType.AnyEnemy)
		{
		}
		
		protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
		{
			// Throws before any selection when the play has no target, so no card is exhausted in
			// that case.
			ArgumentNullException.ThrowIfNull(cardPlay.Target, "cardPlay.Target");
			
			// 选择一张手牌进行消耗
			var prefs = new CardSelectorPrefs(CardSelectorPrefs.ExhaustSelectionPrompt, 1);
			var selectedCard = (await CardSelectCmd.FromHand(choiceContext, Owner, prefs, null, this)).FirstOrDefault();
			
			// If nothing is chosen, the card returns before attacking and deals no damage at all.
			if (selectedCard == null)
				return;
			
			// 消耗选中的卡牌
			await CardCmd.Exhaust(choiceContext, selectedCard);
			// The type test reads the card object that was just exhausted; it does not look the
			// card up again in any pile.
			var isShikigami = selectedCard is Shikigami_Of_Brinovik;
			await BrinovikAnimHelper.PlayMagicAttackAsync(Owner.Creature);
			// 造成首次伤害
			await DamageCmd.Attack(10)
				.FromCard(this)
				.Targeting(cardPlay.Target)
				.Execute(choiceContext);
			// For example, exhausting a Shikigami_Of_Brinovik gives 1 + 1 = 2 hits of 10 before
			// upgrade and 1 + 2 = 3 hits after. Any other card gives a single hit.
			if (isShikigami)
			{
				// 获取额外攻击次数
				var extraCount = DynamicVars["HitCount"].IntValue;
				
				// 额外攻击
				for (int i = 0; i < extraCount; i++)
				{
					await BrinovikAnimHelper.PlayMagicAttackAsync(Owner.Creature);
					await DamageCmd.Attack(10)
						.FromCard(this)
						.Targeting(cardPlay.Target)
						.Execute(choiceContext);
					BrinovikAnimHelper.SwitchToIdle();
				}
			}
		}
		
		protected override void OnUpgrade()
		{
			// Upgrading adds extra hits only, and only after a Shikigami_Of_Brinovik is exhausted.
			DynamicVars["HitCount"].UpgradeValueBy(1m);
		}
	}
}
