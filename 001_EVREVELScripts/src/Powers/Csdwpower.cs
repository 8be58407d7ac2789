/*
 * At the late stage of its owner's turn start, this counter buff makes a 50% roll and takes one of
 * two branches. One branch moves every draw-pile card carrying the Mlcf keyword into hand. If the
 * owner holds Mlwxjynl2 or Mlwxjynl, those cards are then swapped for Mldjlx cards. The other
 * branch moves up to Amount random rare draw-pile cards into hand at zero cost. If the chosen
 * branch finds nothing, one random Csdw card returns from discard, and the power then removes
 * itself.
 */
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.Sounds;
using EVREVEL.Scripts.Cards;
using EVREVEL.Scripts.Keywords;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Powers;

[RegisterPower]
public class Csdwpower : ModPowerTemplate
{
    /// <summary>
    /// Compared against NextInt(100), which yields 0 to 99, so rolls 0 to 49 (50 of 100 values)
    /// choose the tentacle branch.
    /// </summary>
    private const int TentacleChancePercent = 50;

    public override PowerType Type => PowerType.Buff;
    public override PowerStackType StackType => PowerStackType.Counter;
    public override PowerAssetProfile AssetProfile => new(
        "res://EVREVEL/ui/powers/Csdwpower.png",
        "res://EVREVEL/ui/powers/Csdwpower.png"
    );

    public override async Task AfterPlayerTurnStartLate(PlayerChoiceContext choiceContext, Player player)
    {
        // The hook fires for every player's turn start, so other players' turns must be ignored
        // here.
        if (player != Owner.Player)
        {
            return;
        }

        // Draws from the CombatCardGeneration stream: a roll of 49 fetches tentacles, while a roll
        // of 50 fetches rare cards.
        var fetchTentacles = player.RunState.Rng.CombatCardGeneration.NextInt(100) < TentacleChancePercent;
        var obtainedCards = fetchTentacles
            ? await AddTentaclesToHand(choiceContext, player)
            : await AddRareCardsToHand(player);

        // The other branch is never tried as a fallback; only the Csdw return runs when the chosen
        // branch found no eligible card.
        if (!obtainedCards)
        {
            await ReturnCsdwFromDiscard(player);
        }

        // Removal happens on every path, so the power acts once no matter how large its counter
        // is.
        await PowerCmd.Remove(this);
    }

    private async Task<bool> AddTentaclesToHand(PlayerChoiceContext choiceContext, Player player)
    {
        // Every matching card moves, with no limit from Amount; the list is built before any move
        // so the pile is not changed while it is being enumerated.
        var tentacles = player.PlayerCombatState.DrawPile.Cards
            .Where(card => HasKeyword(card, MyKeywords.Mlcf))
            .ToList();
        if (tentacles.Count == 0)
        {
            return false;
        }

        await CardPileCmd.Add(tentacles, PileType.Hand);
        // Must run after the move, because the transform skips any card that is not in the hand.
        await TransformTentaclesForManaPowers(choiceContext, tentacles);
        return true;
    }

    private async Task<bool> AddRareCardsToHand(Player player)
    {
        var candidates = player.PlayerCombatState.DrawPile.Cards
            .Where(card => card.Rarity == CardRarity.Rare)
            .ToList();
        if (candidates.Count == 0)
        {
            return false;
        }

        // Amount caps the picks: for example, Amount 3 with only 2 rares in the draw pile gives 2
        // cards.
        var countToAdd = Math.Min(Amount, candidates.Count);
        for (var i = 0; i < countToAdd; i++)
        {
            var selectedCard = player.RunState.Rng.CombatCardSelection.NextItem(candidates);
            if (selectedCard == null)
            {
                break;
            }

            // Removing the pick keeps the same card from being chosen twice.
            candidates.Remove(selectedCard);
            // The zero cost holds only for this turn or until the card is played.
            selectedCard.EnergyCost.SetThisTurnOrUntilPlayed(0, false);
            await CardPileCmd.Add(selectedCard, PileType.Hand);
        }

        // Candidates are non-empty here, so this is true for any positive Amount; an Amount of
        // zero or less returns false and sends the caller to the Csdw fallback.
        return countToAdd > 0;
    }

    private async Task ReturnCsdwFromDiscard(Player player)
    {
        // At most one Csdw returns, even when the discard pile holds several.
        var csdwCards = player.PlayerCombatState.DiscardPile.Cards.OfType<Csdw>().ToList();
        CardModel? csdw = player.RunState.Rng.CombatCardSelection.NextItem(csdwCards);
        if (csdw != null)
        {
            await CardPileCmd.Add(csdw, PileType.Hand);
        }
    }

    private Task TransformTentaclesForManaPowers(PlayerChoiceContext choiceContext, IEnumerable<CardModel> tentacles)
    {
        // If both powers are present, Mlwxjynl2 wins and the replacements are upgraded.
        var mlwxjynl2Amount = Owner.GetPowerAmount<Mlwxjynl2>();
        var mlwxjynlAmount = Owner.GetPowerAmount<Mlwxjynl>();
        var upgradeToPlusTwo = mlwxjynl2Amount > 0;
        var upgradeToPlusOne = mlwxjynlAmount > 0;
        // When neither power is held, the tentacles stay unchanged; the local function runs only
        // when at least one is present.
        return (!upgradeToPlusTwo && !upgradeToPlusOne) ? Task.CompletedTask : Run();

        async Task Run()
        {
            foreach (var card in tentacles)
            {
                // Cards that also carry Mlfl are skipped. So is any card that has already left the
                // hand.
                if (HasKeyword(card, MyKeywords.Mlfl) || card.Pile?.Type != PileType.Hand)
                {
                    continue;
                }

                await TransformToMldjlx(choiceContext, card, upgradeToPlusTwo);
            }
        }
    }

    /// <summary>
    /// Discards the original, creates one Mldjlx in hand, then makes it free this turn and gives it
    /// Exhaust and Ethereal, upgrading it only when the flag is set.
    /// </summary>
    private async Task TransformToMldjlx(PlayerChoiceContext choiceContext, CardModel card, bool upgraded)
    {
        var owner = card.Owner;
        if (owner == null || card.Pile?.Type != PileType.Hand)
        {
            return;
        }

        await CardCmd.Discard(choiceContext, card);

        // Note that the creature list uses the power's Owner, while the card is created for the
        // discarded card's owner.
        await CardPileCmd.AddToCombatAndPreview<Mldjlx>(
            [Owner],
            PileType.Hand,
            1,
            owner,
            CardPilePosition.Top);

        // The new card is taken to be the last card in hand; if that card is not an Mldjlx, the
        // cost and keyword changes are skipped.
        var addedCard = owner.PlayerCombatState.Hand.Cards.LastOrDefault();
        if (addedCard is not Mldjlx mldjlx)
        {
            return;
        }

        if (upgraded && !mldjlx.IsUpgraded)
        {
            CardCmd.Upgrade(mldjlx);
        }

        mldjlx.EnergyCost.SetThisTurnOrUntilPlayed(0, false);
        // The checks keep a keyword from being applied twice when the card already has it.
        if (!mldjlx.Keywords.Contains(CardKeyword.Exhaust))
        {
            CardCmd.ApplyKeyword(mldjlx, CardKeyword.Exhaust);
        }

        if (!mldjlx.Keywords.Contains(CardKeyword.Ethereal))
        {
            CardCmd.ApplyKeyword(mldjlx, CardKeyword.Ethereal);
        }
    }

    /// <summary>
    /// A keyword counts if it is in either the canonical or the current set; null sets count as not
    /// containing it.
    /// </summary>
    private static bool HasKeyword(CardModel card, CardKeyword keyword) =>
        card.CanonicalKeywords?.Contains(keyword) == true ||
        card.Keywords?.Contains(keyword) == true;
}
