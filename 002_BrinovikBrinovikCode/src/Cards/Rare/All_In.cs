/*
 * Exhausts the entire hand, then adds freshly generated cards to the hand. It picks up to `Cards`
 * distinct prototypes at random from every registered model that is an `AllInCard`, and builds
 * combat copies of them through `CardFactory`. The hover tips preview the Exhaust keyword and two
 * related cards. Upgrading lowers the cost and adds Retain.
 */
using Godot;
using Brinovik.BrinovikCode.Extensions;
using Brinovik.BrinovikCode.Cards.AllIn;
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.DevConsole;
using MegaCrit.Sts2.Core.Factories;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Hooks;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Logging;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.PowersByCard;
using MegaCrit.Sts2.Core.MonsterMoves.Intents;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.ValueProps;

namespace Brinovik.BrinovikCode.Cards.Rare;

public class All_In : BrinovikCard
{
    
    public All_In() : base(2, CardType.Skill,
        CardRarity.Rare, TargetType.Self) {}
    public override string PortraitPath => CardPortrait("AllIn.png");

    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
         new CardsVar(1)
    ];
    
    protected override IEnumerable<IHoverTip> ExtraHoverTips =>
        new List<IHoverTip>
        {
            HoverTipFactory.FromKeyword(CardKeyword.Exhaust), 
            HoverTipFactory.FromCard <Jackpot>(),
            HoverTipFactory.FromCard <Personal_Destruction>()
            
        };
    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // Snapshot the hand first: each exhaust moves a card out of the hand, so walking the live
        // pile while exhausting would change the collection under the loop.
        List<CardModel> handCards = PileType.Hand.GetPile(Owner).Cards.ToList();
        foreach (var card in handCards)
        {
            await CardCmd.Exhaust(choiceContext, card);
        }
        
        List<CardModel> allAllInPrototypes = ModelDb.AllCards
            .Where(card => card is AllInCard)
            .ToList();

        // If no `AllInCard` types are registered, the hand has already been exhausted and nothing
        // replaces it.
        if (allAllInPrototypes.Count == 0)
            return;

        int count = this.DynamicVars.Cards.IntValue;
        var rng = Owner.RunState.Rng.CombatCardGeneration;

        
        var tempPool = allAllInPrototypes.ToList();
        // Cap the picks at the pool size, e.g. `Cards` = 1 with 3 prototypes takes 1, while
        // `Cards` = 5 with only 2 prototypes takes 2.
        int toTake = Math.Min(count, tempPool.Count);
        List<CardModel> selectedPrototypes = new List<CardModel>();

        for (int i = 0; i < toTake; i++)
        {
            CardModel prototype = rng.NextItem(tempPool);
            selectedPrototypes.Add(prototype);
            // Removing each pick from the working pool keeps the selected prototypes distinct.
            tempPool.Remove(prototype);
        }
        
        
        // The same `CombatCardGeneration` stream drives both the prototype picks and the factory's
        // own generation.
        var distinctForCombat = CardFactory.GetDistinctForCombat(
            Owner, 
            selectedPrototypes, 
            selectedPrototypes.Count, 
            Owner.RunState.Rng.CombatCardGeneration);

        foreach (CardModel newCard in distinctForCombat)
        {
            await CardPileCmd.AddGeneratedCardToCombat(newCard, PileType.Hand, Owner);
        }

    }

    /// <summary>
    /// Cost drops from 2 to 1, and Retain keeps the card in hand across turns.
    /// </summary>
    protected override void OnUpgrade()
    {
        base.EnergyCost.UpgradeBy(-1);
        AddKeyword(CardKeyword.Retain);
    }
        
}
