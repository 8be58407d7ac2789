/*
 * Csapower is a single-stack buff that acts once, on the next card its owner's player plays, and
 * then hands over to Csbpower. BeforeCardPlayed marks the card in this instance's set.
 * AfterCardPlayed acts only if it can unmark that same card. It then flashes, calls
 * RuptureHelper.TriggerRupture with a count of 1 while excluding the played card, removes itself
 * and applies Csbpower. Csbpower hands back to Csapower in the same way, so the two powers
 * alternate card by card.
 */
using System.Collections.Generic;
using HarmonyLib;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Combat;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Powers;

[RegisterPower]
public class Csapower : ModPowerTemplate
{
    private const int ResolveExhaustCount = 1;

    public override PowerType Type => PowerType.Buff;
    public override PowerStackType StackType => PowerStackType.Single;

    public override PowerAssetProfile AssetProfile => new(
        IconPath: "res://EVREVEL/ui/powers/csapower.png",
        BigIconPath: "res://EVREVEL/ui/powers/csapower.png"
    );

    /// <summary>
    /// Each power instance gets its own Data, so marked cards are never shared between instances.
    /// </summary>
    protected override object InitInternalData()
    {
        return new Data();
    }

    private class Data
    {
        /// <summary>
        /// Holds the cards that passed the owner check before play and are still waiting for their
        /// after-play step.
        /// </summary>
        public readonly HashSet<CardModel> MarkedCards = [];
    }

    private async Task TriggerRupture(
        MegaCrit.Sts2.Core.GameActions.Multiplayer.PlayerChoiceContext choiceContext,
        int totalCount,
        CardModel? excludedCard)
    {
        await RuptureHelper.TriggerRupture(
            choiceContext,
            Owner.Player!,
            totalCount,
            excludedCard,
            false
        );
    }

    public override Task BeforeCardPlayed(CardPlay cardPlay)
    {
        if (cardPlay.Card.Owner != Owner.Player)
            return Task.CompletedTask;

        GetInternalData<Data>().MarkedCards.Add(cardPlay.Card);

        return Task.CompletedTask;
    }

    public override async Task AfterCardPlayed(
        MegaCrit.Sts2.Core.GameActions.Multiplayer.PlayerChoiceContext choiceContext,
        CardPlay cardPlay)
    {
        if (cardPlay.Card.Owner != Owner.Player)
            return;

        // Remove returns false for any card that BeforeCardPlayed did not mark on this instance,
        // and the play is then ignored. Removing the card also keeps it from triggering twice.
        if (!GetInternalData<Data>().MarkedCards.Remove(cardPlay.Card))
            return;

        Flash();
        await TriggerRupture(choiceContext, ResolveExhaustCount, cardPlay.Card);

        // The power removes itself after the rupture and before Csbpower is applied, so the owner
        // never holds both powers once the swap is done.
        await PowerCmd.Remove(this);

        await PowerCmd.Apply<Csbpower>(
            choiceContext,
            Owner,
            1,
            Owner,
            null,
            false
        );
    }
}
