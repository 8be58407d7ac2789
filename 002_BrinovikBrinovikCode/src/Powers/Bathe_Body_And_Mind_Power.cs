using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Powers;

namespace Brinovik.BrinovikCode.Powers;

public sealed class Bathe_Body_And_Mind_Power : Brinovik_Power
{
    public override PowerType Type => PowerType.Buff;
    public override PowerStackType StackType => PowerStackType.Single;
    
    public override string CustomPackedIconPath => "res://Brinovik/Images/Powers/BatheBodyAndMind-P.png";
    public override string CustomBigIconPath => "res://Brinovik/Images/Powers/BatheBodyAndMind-P.png";

    /// <summary>
    /// At the start of the owner's turn, return one random exhausted card to the draw pile per layer.
    /// </summary>
    public override async Task AfterPlayerTurnStart(PlayerChoiceContext choiceContext, Player player)
    {
        // Fires for every player's turn start, so other players' turns are ignored.
        if (player != Owner.Player)
            return;

        // Amount is read once, so layers added while cards are being returned do not change this
        // turn's count.
        var layers = Amount; // Current layers of power

        if (layers <= 0)
            return;
        
        var exhaustPile = PileType.Exhaust.GetPile(Owner.Player);

        // Recover based on the current number of power layers
        for (var i = 0; i < layers; i++)
        {
            // Stop when the exhaust pile is empty
            if (exhaustPile.Cards.Count == 0)
            {
                // With fewer exhausted cards than layers, the loop stops early; for 3 layers and 1
                // exhausted card, one card returns.
                break;
            }
            
            // Uses the card selection stream so random picks stay in step with the run's seeded
            // randomness.
            var rng = player.RunState.Rng.CombatCardSelection;
            
            // Randomly select a card from the exhaust pile
            var cardToRecover = rng.NextItem(exhaustPile.Cards);
            
            if (cardToRecover != null)
            {
                // Place the selected card in the draw pile
                await CardPileCmd.Add(cardToRecover, PileType.Draw, CardPilePosition.Bottom);
            }
        }
    }
}
