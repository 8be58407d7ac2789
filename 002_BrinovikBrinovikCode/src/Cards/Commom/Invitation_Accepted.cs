/*
 * Defines a retained one-cost attack whose damage grows with the number of Estrus cards the owner
 * has across the draw pile, hand and discard pile. OnPlay calls CountEstrusInAllPiles and
 * multiplies the result by the damage variable to get a single hit. BeforeHandDraw adds a new
 * Estrus to the hand whenever this card is in hand as the owner is about to draw. While the card
 * is kept in hand, it therefore feeds its own Estrus count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Godot;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.ValueProps;
using Brinovik.BrinovikCode.Cards.Status;
using Brinovik.BrinovikCode.Cards.Token;


namespace Brinovik.BrinovikCode.Cards.Commom
{
	public class Invitation_Accepted : BrinovikCard
	{
		public override string PortraitPath => CardPortrait("InvitationAccepted.png");
		
		/// <summary>
		/// Damage per Estrus card, not the total damage; OnUpgrade raises it from 6 to 9.
		/// </summary>
		protected override IEnumerable<DynamicVar> CanonicalVars => new[]
		{
			new DamageVar(6, DamageProps.attack), // 每张快感卡的伤害
		};
		
		protected override IEnumerable<IHoverTip> ExtraHoverTips => new List<IHoverTip>
		{
			HoverTipFactory.FromCard<Estrus>()
		};
		
		public sealed override IEnumerable<CardKeyword> CanonicalKeywords => [CardKeyword.Retain];

		public Invitation_Accepted() : base(1, CardType.Attack, CardRarity.Common, TargetType.AnyEnemy)
		{
		}

		protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
		{
			ArgumentNullException.ThrowIfNull(cardPlay.Target, "cardPlay.Target");
			
			// 遍历抽牌堆、弃牌堆、手牌，统计快感卡数量
			var estrusCount = CountEstrusInAllPiles();
			
			// With zero Estrus the play does nothing: no animation and no zero-damage hit. For
			// example, 3 Estrus at 6 each give one hit of 18, or 27 once upgraded.
			if (estrusCount > 0)
			{
				var damagePerEstrus = DynamicVars.Damage.IntValue;
				var totalDamage = estrusCount * damagePerEstrus;
				await BrinovikAnimHelper.PlayAttackAsync(Owner.Creature);
				await DamageCmd.Attack(totalDamage)
					.FromCard(this)
					.Targeting(cardPlay.Target)
					.Execute(choiceContext);
				BrinovikAnimHelper.SwitchToIdle();
			}
		}
		
		/// <summary>
		/// Cards in the exhaust pile are not counted, so an Estrus that has been exhausted no
		/// longer adds damage.
		/// </summary>
		private int CountEstrusInAllPiles()
		{
			int count = 0;
			count += PileType.Draw.GetPile(Owner).Cards.Count(c => c is Estrus);
			count += PileType.Hand.GetPile(Owner).Cards.Count(c => c is Estrus);
			count += PileType.Discard.GetPile(Owner).Cards.Count(c => c is Estrus);

			return count;
		}

		public override async Task BeforeHandDraw(Player player, PlayerChoiceContext choiceContext, ICombatState combatState)
		{
			// The Pile check limits the effect to the copy in hand, so a copy in the draw or
			// discard pile does nothing. The Owner check ignores other players' draws.
			if (player == Owner && Pile != null && Pile.Type == PileType.Hand)
			{
				var card = CombatState.CreateCard<Estrus>(Owner);
				await CardPileCmd.AddGeneratedCardToCombat(card, PileType.Hand, Owner);
			}
		}

		protected override void OnUpgrade()
		{
			DynamicVars.Damage.UpgradeValueBy(3m);
		}
	}
}
