/*
 * Turns every transformable card with the Mlcf keyword in the player's draw pile, hand and discard
 * pile into a random card from five character card pools, then makes each new card free for the
 * rest of the combat. TransformAll gathers the targets and asks GetReplacementOptions for the
 * candidate pool. It pairs each target with a newly created card and hands all the pairs to
 * CardCmd.Transform in one call. The upgradeStarterCards flag switches the pool between Basic
 * cards, which are also upgraded after transforming, and all cards that are neither Basic nor
 * Token. HasKeyword serves both the target filter and the pool filter.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.CardPools;
using MegaCrit.Sts2.Core.Nodes.CommonUi;
using MegaCrit.Sts2.Core.Random;
using EVREVEL.Scripts.Keywords;

namespace EVREVEL.Scripts.Powers;

internal static class CsedxtTentacleTransformer
{
    public static async Task TransformAll(PlayerChoiceContext choiceContext, Player player, bool upgradeStarterCards)
    {
        // The exhaust pile is not searched. Distinct stops a card that turns up in more than one
        // pile list from being transformed twice.
        var targets = player.GetPile(PileType.Draw).Cards
            .Concat(player.GetPile(PileType.Hand).Cards)
            .Concat(player.GetPile(PileType.Discard).Cards)
            .Where(card => card.IsTransformable && HasKeyword(card, MyKeywords.Mlcf))
            .Distinct()
            .ToList();

        if (targets.Count == 0)
        {
            return;
        }

        // The pool is built only after targets are found, so a call with nothing to transform
        // skips the card pool queries.
        var replacements = GetReplacementOptions(player, upgradeStarterCards);
        if (replacements.Count == 0)
        {
            return;
        }

        var rng = player.RunState.Rng.CombatCardGeneration;
        var transformations = new List<CardTransformation>();
        foreach (var card in targets)
        {
            // Each target draws on its own from the combat card generation stream, so two targets
            // can become the same card; with 3 targets and 10 options there are 3 separate picks.
            var template = rng.NextItem(replacements);
            // A target without a card scope cannot create its replacement, so it is left
            // unchanged.
            if (template == null || card.CardScope == null)
            {
                continue;
            }

            transformations.Add(new CardTransformation(card, card.CardScope.CreateCard(template, player)));
        }

        if (transformations.Count == 0)
        {
            return;
        }

        var results = (await CardCmd.Transform(transformations)).ToList();
        foreach (var result in results)
        {
            // Failed transformations get neither the upgrade nor the free cost.
            if (!result.success)
            {
                continue;
            }

            if (upgradeStarterCards)
            {
                CardCmd.Upgrade(result.cardAdded);
            }
            result.cardAdded.SetToFreeThisCombat();
        }
    }

    private static List<CardModel> GetReplacementOptions(Player player, bool upgradeStarterCards)
    {
        var allCards = ModelDb.CardPool<IroncladCardPool>().GetUnlockedCards(player.UnlockState, player.RunState.CardMultiplayerConstraint)
            .Concat(ModelDb.CardPool<SilentCardPool>().GetUnlockedCards(player.UnlockState, player.RunState.CardMultiplayerConstraint))
            .Concat(ModelDb.CardPool<RegentCardPool>().GetUnlockedCards(player.UnlockState, player.RunState.CardMultiplayerConstraint))
            .Concat(ModelDb.CardPool<NecrobinderCardPool>().GetUnlockedCards(player.UnlockState, player.RunState.CardMultiplayerConstraint))
            .Concat(ModelDb.CardPool<DefectCardPool>().GetUnlockedCards(player.UnlockState, player.RunState.CardMultiplayerConstraint));

        // Basic mode keeps only Basic cards; otherwise Basic and Token cards are dropped, and
        // cards with Cspy are always excluded from the pool.
        return allCards
            .Where(card => card.CanBeGeneratedInCombat)
            .Where(card => upgradeStarterCards
                ? card.Rarity == CardRarity.Basic
                : card.Rarity != CardRarity.Basic && card.Rarity != CardRarity.Token)
            .Where(card => !HasKeyword(card, MyKeywords.Cspy))
            .Distinct()
            .ToList();
    }

    private static bool HasKeyword(CardModel card, CardKeyword keyword)
    {
        // A null keyword list counts as not having the keyword, and a match in either the
        // canonical or the current list is enough.
        return card.CanonicalKeywords?.Contains(keyword) == true || card.Keywords?.Contains(keyword) == true;
    }
}
