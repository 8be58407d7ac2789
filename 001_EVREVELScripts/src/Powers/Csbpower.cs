/*
 * Csbpower is a single-stack buff that copies the next card its owner's player plays and then
 * hands over to Csapower. A card marked before play is unmarked after play. A clone of it is added
 * to the bottom of the hand and shown as a 1.5-second horizontal preview. Then this power removes
 * itself and applies Csapower, which continues the alternation.
 */
using System.Collections.Generic;
using HarmonyLib;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.CommonUi;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Powers;

[RegisterPower]
public class Csbpower : ModPowerTemplate
{
    public override PowerType Type => PowerType.Buff;
    public override PowerStackType StackType => PowerStackType.Single;

    public override PowerAssetProfile AssetProfile => new(
        IconPath: "res://EVREVEL/ui/powers/csbpower.png",
        BigIconPath: "res://EVREVEL/ui/powers/csbpower.png"
    );

    protected override object InitInternalData() => new Data();

    private class Data
    {
        public readonly HashSet<CardModel> MarkedCards = [];
    }

    /// <summary>
    /// Only cards owned by this power's player are marked, so other players' plays never reach the
    /// copy step.
    /// </summary>
    public override Task BeforeCardPlayed(CardPlay cardPlay)
    {
        if (cardPlay.Card.Owner != Owner.Player)
            return Task.CompletedTask;

        GetInternalData<Data>().MarkedCards.Add(cardPlay.Card);

        return Task.CompletedTask;
    }

    public override async Task AfterCardPlayed(
        PlayerChoiceContext choiceContext,
        CardPlay cardPlay)
    {
        if (cardPlay.Card.Owner != Owner.Player)
            return;

        if (!GetInternalData<Data>().MarkedCards.Remove(cardPlay.Card))
            return;

        Flash();

        // CreateClone runs only after the original card has finished its play, and the clone is
        // what goes into the hand.
        var copy = cardPlay.Card.CreateClone();

        // AddGeneratedCardToCombat is awaited first, and its result is passed to
        // PreviewCardPileAdd for display.
        CardCmd.PreviewCardPileAdd(
            await CardPileCmd.AddGeneratedCardToCombat(
                copy,
                PileType.Hand,
                Owner.Player!,
                CardPilePosition.Bottom),
            duration: 1.5f,
            CardPreviewStyle.HorizontalLayout);

        // Removal happens before Csapower is applied, in the same order that Csapower uses when it
        // swaps back.
        await PowerCmd.Remove(this);

        await PowerCmd.Apply<Csapower>(
            choiceContext,
            Owner,
            1,
            Owner,
            null,
            false
        );
    }
}
