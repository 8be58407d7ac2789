/*
 * One-cost curse that cannot be upgraded and carries `VirtualImage`. Playing it asks the owner to
 * pick up to one hand card to discard, then removes the curse from combat. Left in hand at turn
 * end, it drains the `Energy` var's value, 1, from the owner each turn until it is played.
 */
using Godot;
using Brinovik.BrinovikCode.Extensions;
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.CardSelection;
using MegaCrit.Sts2.Core.DevConsole;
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
using Brinovik.BrinovikCode;
using Brinovik.BrinovikCode.Extensions;

namespace Brinovik.BrinovikCode.Cards.Status;

public class Restraint : BrinovikCard
{
    public Restraint() : base(1, CardType.Curse,
        CardRarity.Status, TargetType.Self)
    {
    }
    public override string PortraitPath => CardPortrait("Restraint.png");

    public override int MaxUpgradeLevel => 0;

    /// <summary>
    /// Setting this flag is what pairs the card with the `OnTurnEndInHand` override below.
    /// </summary>
    public override bool HasTurnEndInHandEffect => true;
    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new EnergyVar(1)
    ];
    public override IEnumerable<CardKeyword> CanonicalKeywords =>
        new List<CardKeyword> {BrinovikKeyword.VirtualImage};
    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        IEnumerable<CardModel> selectedCards = await CardSelectCmd.FromHandForDiscard(choiceContext, base.Owner, new CardSelectorPrefs(CardSelectorPrefs.DiscardSelectionPrompt, 1), null, this);
        // Nothing is selected when the hand is empty or the choice yields no card, giving null;
        // the discard is then skipped, but the curse is still removed.
        CardModel selectedCard = selectedCards.FirstOrDefault<CardModel>();
        if (selectedCard != null)
        {
            await CardCmd.Discard(choiceContext, selectedCard);
        }
        await CardPileCmd.RemoveFromCombat(this);
    }
    
    protected override async Task OnTurnEndInHand(PlayerChoiceContext choiceContext)
    {
        
        // The loss amount comes from the `Energy` var rather than a literal, so changing
        // `EnergyVar(1)` changes the drain.
        await PlayerCmd.LoseEnergy(DynamicVars.Energy.IntValue, base.Owner);
        
    }
}
