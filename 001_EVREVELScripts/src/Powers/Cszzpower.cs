/*
 * Defines a counter buff that lowers the energy cost of the owner's Cspy cards in hand by 1,
 * spending one stack each time a discounted card is played. TryModifyEnergyCostInCombat tags each
 * card it discounts with the Cszzmodified keyword. AfterCardPlayed looks for that tag to know
 * which play to charge, and ClearAllMarkers strips leftover tags once the stacks reach zero. Any
 * remaining stacks are dropped when the player side's turn ends.
 */
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.CardRewardAlternatives;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Merchant;
using MegaCrit.Sts2.Core.Entities.Multiplayer;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.Entities.Rooms;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Hooks;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Localization.Formatters;
using MegaCrit.Sts2.Core.Localization.Macros;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Rewards;
using MegaCrit.Sts2.Core.Rooms;
using EVREVEL.Scripts.Keywords;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Powers;

[RegisterPower]
public class Cszzpower : ModPowerTemplate
{
    public override PowerType Type => PowerType.Buff;
    public override PowerStackType StackType => PowerStackType.Counter;
    public override PowerAssetProfile AssetProfile => new("res://EVREVEL/ui/powers/cszzpower.png", "res://EVREVEL/ui/powers/cszzpower.png");

    private bool HasCspyKeyword(CardModel? card)
    {
        if (card == null) return false;
        if (card.CanonicalKeywords != null && card.CanonicalKeywords.Contains(MyKeywords.Cspy)) return true;
        if (card.Keywords != null && card.Keywords.Contains(MyKeywords.Cspy)) return true;
        return false;
    }

    private bool HasModifiedMarker(CardModel? card)
    {
        if (card == null) return false;
        if (card.CanonicalKeywords != null && card.CanonicalKeywords.Contains(MyKeywords.Cszzmodified)) return true;
        if (card.Keywords != null && card.Keywords.Contains(MyKeywords.Cszzmodified)) return true;
        return false;
    }

    private void ClearAllMarkers()
    {
        var player = Owner.Player;
        if (player == null) return;
        // Exhaust is included so a tagged card that was exhausted instead of played also loses its
        // tag.
        var targetPiles = new[] { PileType.Hand, PileType.Draw, PileType.Discard, PileType.Exhaust };
        foreach (var pileType in targetPiles)
        {
            // A pile that throws InvalidOperationException is skipped, so the remaining piles are
            // still cleared.
            try
            {
                var pile = player.GetPile(pileType);
                if (pile != null)
                {
                    foreach (var card in pile.Cards)
                    {
                        if (HasModifiedMarker(card))
                        {
                            CardCmd.RemoveKeyword(card, MyKeywords.Cszzmodified);
                        }
                    }
                }
            }
            catch (InvalidOperationException)
            {
            }
        }
    }

    public override bool TryModifyEnergyCostInCombat(CardModel card, decimal originalCost, out decimal modifiedCost)
    {
        modifiedCost = originalCost;

        if (card.Owner.Creature != Owner) return false;
        if (!HasCspyKeyword(card)) return false;
        if (card.Pile?.Type != PileType.Hand) return false;
        if (Amount <= 0) return false;
        // Zero-cost cards are left alone, so they are never tagged and never spend a stack; a cost
        // of 2 becomes 1 and a cost of 1 becomes 0.
        if (originalCost <= decimal.Zero) return false;

        modifiedCost = originalCost - decimal.One;

        // This check keeps repeated cost queries on the same card from adding the keyword more
        // than once.
        if (!HasModifiedMarker(card))
        {
            CardCmd.ApplyKeyword(card, MyKeywords.Cszzmodified);
        }

        return true;
    }

    public override async Task AfterCardPlayed(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        var card = cardPlay.Card;
        // The card's owner is not checked here; the tag alone decides whether a stack is spent.
        if (!HasModifiedMarker(card)) return;
        CardCmd.RemoveKeyword(card, MyKeywords.Cszzmodified);
        if (Amount > 0)
        {
            await PowerCmd.Decrement(this);
        }
    }

    public override async Task AfterPowerAmountChanged(PlayerChoiceContext choiceContext, PowerModel power, decimal amount, Creature? applier, CardModel? cardSource)
    {
        // Runs only when a reduction of this power leaves it at 0, such as the last Decrement.
        // Cards still tagged in any pile then stop counting as discounted.
        if (power == this && amount < decimal.Zero && Amount == 0)
        {
            ClearAllMarkers();
        }
        await Task.CompletedTask;
    }

    public override async Task AfterSideTurnEnd(PlayerChoiceContext choiceContext, CombatSide side, IEnumerable<Creature> participants)
    {
        // Fires at the end of the player side's turn no matter which side owns this power.
        if (side != CombatSide.Player) return;
        if (Amount > 0)
        {
            await PowerCmd.Remove(this);
        }
    }
}
