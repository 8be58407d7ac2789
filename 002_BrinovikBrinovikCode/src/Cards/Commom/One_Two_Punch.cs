/*
 * Defines a one-cost attack that can be played normally and also plays itself from the exhaust
 * pile. Whenever the owner is about to draw a hand while this card is exhausted, BeforeHandDraw
 * calls AutoPlay on it. That runs OnPlay, which deals the damage variable: 8, or 10 once upgraded.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Godot;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.ValueProps;
using Brinovik.BrinovikCode.Extensions;

namespace Brinovik.BrinovikCode.Cards.Commom
{
	public class One_Two_Punch : BrinovikCard
	{
		public override string PortraitPath => CardPortrait("OneTwoPunch.png");
		protected override IEnumerable<DynamicVar> CanonicalVars => new DynamicVar[]
		{
			new DamageVar(8, DamageProps.attack),
		};
		
		public sealed override IEnumerable<CardKeyword> CanonicalKeywords => [BrinovikKeyword.Automatic];
		
		public One_Two_Punch() : base(1, CardType.Attack, CardRarity.Common, TargetType.AnyEnemy)
		{
		}
		
		protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
		{
			await BrinovikAnimHelper.PlayAttackAsync(Owner.Creature);
			await DamageCmd.Attack(DynamicVars.Damage.BaseValue)
				.FromCard(this)
				.Targeting(cardPlay.Target)
				.Execute(choiceContext);
			BrinovikAnimHelper.SwitchToIdle();
		}
		/// <summary>
		/// This hook fires for every player's hand draw, so the Owner check keeps the card from
		/// acting on another player's draw. It repeats on each of the owner's draws for as long as
		/// the card stays in the exhaust pile.
		/// </summary>
		public override async Task BeforeHandDraw(Player player, PlayerChoiceContext choiceContext, ICombatState combatState)
		{
			var pile = Pile;
			if (pile != null && pile.Type == PileType.Exhaust && player == Owner)
			{
				await CardCmd.AutoPlay(choiceContext, this, null, AutoPlayType.Default);
			}
		}
		
		protected override void OnUpgrade()
		{
			DynamicVars.Damage.UpgradeValueBy(2m);
		}
	}
}
