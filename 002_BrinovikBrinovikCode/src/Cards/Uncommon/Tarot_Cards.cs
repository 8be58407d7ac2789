/*
 * Adds randomly chosen Tarot cards to the owner's hand. The candidates are every card model in
 * ModelDb that is a TarotCard. Picks come from the run's combat card generation RNG, and each pick
 * is removed from the pool, so no Tarot card is chosen twice in one play. Each pick becomes a new
 * combat card placed on top of the hand.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.DevConsole.ConsoleCommands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using Brinovik.BrinovikCode.Extensions;
using Brinovik.BrinovikCode.Powers;
using MegaCrit.Sts2.Core.Logging;
using MegaCrit.Sts2.Core.Random;
using System.Linq;
using MegaCrit.Sts2.Core.Random.Seeded;
using Godot;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization;
using System;
namespace Brinovik.BrinovikCode.Cards.Uncommon;
public class Tarot_Cards : BrinovikCard
{
	public Tarot_Cards() : base(
		energyCost: 1,
		type: CardType.Skill,
		rarity: CardRarity.Uncommon,
		target: TargetType.Self
	){ }
	public override string PortraitPath => CardPortrait("TarotCards.png");
	protected override IEnumerable<DynamicVar> CanonicalVars =>
	[
		new CardsVar(1)
	];

	protected override IEnumerable<IHoverTip> ExtraHoverTips=>new List<IHoverTip>()
	{
		HoverTipFactory.FromKeyword(BrinovikKeyword.Tarot)
	};
	protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
	{
		var allTarotPrototypes = ModelDb.AllCards.Where(card => card is TarotCard).ToList();
		// When no Tarot cards exist, the play ends here with no effect.
		if (allTarotPrototypes.Count==0) return;
		var count = this.DynamicVars.Cards.IntValue;
		var rng = this.Owner.RunState.Rng.CombatCardGeneration;

		var tempPool = allTarotPrototypes.ToList();
		// The number of picks is capped at the pool size. For example, with 2 to pick after
		// upgrade but only 1 Tarot card available, one is taken, and NextItem is never called on
		// an empty list.
		int toTake = Math.Min(count,tempPool.Count);
		var selectedPrototypes = new List<CardModel>();
		for (int i=0;i<toTake;i++)
		{
			var prototype=rng.NextItem(tempPool);
			selectedPrototypes.Add(prototype);
			tempPool.Remove(prototype);
		}

		foreach (var prototype in selectedPrototypes)
		{
			// A combat instance is created from the prototype for the owner, and a null result is
			// skipped.
			var card=this.CombatState.CreateCard(prototype,this.Owner);
			if (card!=null)
			{
				// Cards are added in pick order, each going on top of the hand pile.
				await CardPileCmd.AddGeneratedCardToCombat(
					card,
					PileType.Hand,
					this.Owner,
					CardPilePosition.Top);
			}
		}
	}
	protected override void OnUpgrade()
	{
		this.DynamicVars.Cards.UpgradeValueBy(1m);
	}
}
