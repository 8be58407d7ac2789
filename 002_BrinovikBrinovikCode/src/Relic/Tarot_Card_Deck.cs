/*
 * At the start of the first turn for the owner's side, picks up to CardsVar (3) different tarot
 * cards at random from every TarotCard in ModelDb. It shows them on a choose-a-card screen and
 * adds the chosen card to the end of the hand. Picks use the CombatCardGeneration generator, and
 * each prototype is removed from a working copy, so no card repeats.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using BaseLib.Utils;

using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.Entities.Relics;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Hooks;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Random;

using Brinovik.BrinovikCode.Cards;
using Brinovik.BrinovikCode.Charaters;

namespace Brinovik.BrinovikCode.Relic;

/// <summary>
/// Tarot_Card_Deck
/// </summary>
[Pool(typeof(BrinovikRelicPool))]
public class Tarot_Card_Deck : BrinovikRelics
{
    public override RelicRarity Rarity => RelicRarity.Shop;
    public override string PackedIconPath => "res://Brinovik/Images/Relics/Tarot_Card_Deck.png";
    protected override string PackedIconOutlinePath => "res://Brinovik/Images/Relics/Tarot_Card_Deck.png";
    protected override string BigIconPath => "res://Brinovik/Images/Relics/Tarot_Card_Deck.png";
    
    protected override IEnumerable<DynamicVar> CanonicalVars => new DynamicVar[]
    {
        new CardsVar(3)
    };
    
    // Add effect: draw 3 tarots, player choose 1
    public override async Task BeforeSideTurnStart(PlayerChoiceContext choiceContext, CombatSide side, IReadOnlyList<Creature> participants,ICombatState combatState)
    {
        // The hook fires for each side, and it goes on only for a side whose participants include
        // the owner's creature.
        if (!participants.Contains(Owner.Creature))
        {
            return;
        }

        // Every turn after the first returns here.
        if (Owner.PlayerCombatState.TurnNumber > 1)
        {
            return;
        }

        // Flash runs before the pool check, so the relic flashes even when no tarot card exists.
        Flash();
        
        // Get tarot pool
        var allTarotPrototypes = ModelDb.AllCards
            .Where(card => card is TarotCard)
            .ToList();
        if (allTarotPrototypes.Count == 0)
            return;

        // Choose count (Card)
        var chooseCount = DynamicVars.Cards.IntValue;

        // Random selection
        var rng = Owner.RunState.Rng.CombatCardGeneration;
        var tempPool = allTarotPrototypes.ToList(); 
        // If fewer tarots exist than chooseCount, for example 2 with a count of 3, only 2 are
        // offered.
        var toTake = Math.Min(chooseCount, tempPool.Count); // prevent empty pool
        var selectedPrototypes = new List<CardModel>();

        for (var i = 0; i < toTake; i++)
        {
            var prototype = rng.NextItem(tempPool);
            selectedPrototypes.Add(prototype);
            // Removing each pick from tempPool keeps the offered cards distinct. tempPool is a
            // separate list, so allTarotPrototypes is left unchanged.
            tempPool.Remove(prototype); 
        }

        // Make cards for UI (in 3 backs)
        var cardsToChoose = selectedPrototypes
            .Select(p => combatState.CreateCard(p, Owner))
            .Where(c => c != null)
            .ToList()!; 
        
        // Open card select UI
        var selected = await CardSelectCmd.FromChooseACardScreen(
            choiceContext,  
            cardsToChoose,    
            Owner,                  
            false        
        );
        
        
        
        // When no card comes back from the screen, nothing is added to the hand.
        if (selected != null)
        {
            // add to hand
            await CardPileCmd.AddGeneratedCardToCombat(
                selected,          
                PileType.Hand, 
                Owner, 
                CardPilePosition.Bottom);
        }
    }
}
