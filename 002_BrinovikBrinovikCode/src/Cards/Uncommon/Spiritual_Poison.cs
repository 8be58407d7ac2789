/*
 * An attack that first puts a generated Curse card on top of the owner's draw pile, then hits the
 * chosen enemy and applies Curse_Power to it. The added Curse is previewed and followed by a
 * half-second wait before the attack animation starts. The idle pose is restored after damage
 * resolves and before the power is applied. Upgrading raises both the damage and the stack count.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.ValueProps;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.GameActions;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using Brinovik.BrinovikCode.Extensions;
using Brinovik.BrinovikCode.Powers;
using Brinovik.BrinovikCode.Cards.Status;

namespace Brinovik.BrinovikCode.Cards.Uncommon;
public class Spiritual_Poison : BrinovikCard
{
	public Spiritual_Poison() : base(
		energyCost: 2,
		type: CardType.Attack,
		rarity: CardRarity.Uncommon,
		target: TargetType.AnyEnemy
	){ }
	public override string PortraitPath => CardPortrait("SpiritualPoison.png");
	protected override IEnumerable<DynamicVar> CanonicalVars =>
	[
		new DamageVar(6m,ValueProp.Move),
		new PowerVar<Curse_Power>(2m)
	];
	
	protected override IEnumerable<IHoverTip> ExtraHoverTips=>new List<IHoverTip>()
	{
		HoverTipFactory.FromCard<Curse>(),
		HoverTipFactory.FromPower<Curse_Power>()
	};

	protected override async Task OnPlay(PlayerChoiceContext choiceContext,CardPlay cardPlay)
	{
		Curse curse = this.CombatState.CreateCard<Curse>(this.Owner);
		var result=await CardPileCmd.AddGeneratedCardToCombat(
			curse,
			PileType.Draw,
			Owner,
			position: CardPilePosition.Top);
		CardCmd.PreviewCardPileAdd(result);
		await Cmd.Wait(0.5f);
		// This throws when no enemy was chosen. By this point the Curse card has already been
		// added to the draw pile.
		ArgumentNullException.ThrowIfNull(cardPlay.Target, "cardPlay.Target");
		await BrinovikAnimHelper.PlayMagicAttackAsync(this.Owner.Creature);
		// Damage uses the var's BaseValue, which is 6, or 8 after upgrade.
		await DamageCmd.Attack(this.DynamicVars.Damage.BaseValue)
			.FromCard(this)
			.Targeting(cardPlay.Target)
			.Execute(choiceContext);
		BrinovikAnimHelper.SwitchToIdle();
		// The stack count is read through the var name "Curse_Power": 2, or 3 after upgrade. The
		// owner's creature and this card are passed as the source.
		await PowerCmd.Apply<Curse_Power>(
			choiceContext,
			cardPlay.Target,
			this.DynamicVars["Curse_Power"].BaseValue,
			this.Owner.Creature,
			this);
	}
	protected override void OnUpgrade()
	{
		this.DynamicVars.Damage.UpgradeValueBy(2m);
		this.DynamicVars["Curse_Power"].UpgradeValueBy(1m);
	}
}
