/*
 * A three-cost attack with Retain whose damage scales with the number of cards in the owner's
 * exhaust pile. The damage var is built from a base of 0, an extra amount of 1 and a multiplier
 * that counts the exhaust pile's cards. On play it runs the attack animation, hits the target with
 * a slash effect and a blunt sound, then returns to idle.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.DevConsole.ConsoleCommands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.ValueProps;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.GameActions;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Hooks;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using Brinovik.BrinovikCode.Extensions;
using Brinovik.BrinovikCode.Powers;

namespace Brinovik.BrinovikCode.Cards.Uncommon;
public class Witch_Housing_Complex : BrinovikCard
{
	public Witch_Housing_Complex() : base(
		energyCost: 3,
		type: CardType.Attack,
		rarity: CardRarity.Uncommon,
		target: TargetType.AnyEnemy
	){ }
	public override string PortraitPath => CardPortrait("WitchHousingComplex.png");

	public override IEnumerable<CardKeyword> CanonicalKeywords=>new CardKeyword[]
	{
		CardKeyword.Retain
	};
	protected override IEnumerable<DynamicVar> CanonicalVars =>
	[
		new CalculationBaseVar(0m),
		new ExtraDamageVar(1m),
		new CalculatedDamageVar(ValueProp.Move).WithMultiplier(
			(card,_)=>(decimal)PileType.Exhaust.GetPile(card.Owner).Cards.Count
		)
	];
	protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
	{
		// This throws if no enemy target was given, before any animation runs.
		ArgumentNullException.ThrowIfNull(cardPlay.Target, "cardPlay.Target");
		await BrinovikAnimHelper.PlayAttackAsync(this.Owner.Creature);
		await DamageCmd.Attack(this.DynamicVars.CalculatedDamage)
			.FromCard(this)
			.Targeting(cardPlay.Target)
			.WithHitFx("vfx/vfx_attack_slash", null, "blunt_attack.mp3") 
			.Execute(choiceContext);
		BrinovikAnimHelper.SwitchToIdle();
	}
	protected override void OnUpgrade()
	{
		// Upgrading only lowers the cost from 3 to 2; the damage vars are unchanged.
		this.EnergyCost.UpgradeBy(-1);
	}
}
