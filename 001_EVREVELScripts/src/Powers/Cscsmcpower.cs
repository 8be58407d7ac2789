/*
 * Cscsmcpower is a lasting single-stack buff. Every Attack or Skill card its owner's player plays
 * that carries the Cspy keyword is copied into the hand. It uses the same mark-then-unmark pattern
 * as Csbpower: BeforeCardPlayed filters and marks, and AfterCardPlayed clones and previews only
 * the cards it can unmark. Unlike Csbpower, it never removes itself, so it repeats for every
 * matching card.
 */
using System.Collections.Generic;
using HarmonyLib;
using EVREVEL.Scripts.Keywords;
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
public sealed class Cscsmcpower : ModPowerTemplate
{
    public override PowerType Type => PowerType.Buff;

    public override PowerStackType StackType => PowerStackType.Single;

    public override PowerAssetProfile AssetProfile => new(
        IconPath: "res://EVREVEL/ui/powers/cscsmcpower.png",
        BigIconPath: "res://EVREVEL/ui/powers/cscsmcpower.png"
    );

    protected override object InitInternalData() => new Data();

    public override Task BeforeCardPlayed(CardPlay cardPlay)
    {
        if (cardPlay.Card.Owner != Owner.Player)
            return Task.CompletedTask;

        // Filtering here means unqualified cards never enter the set, so AfterCardPlayed ignores
        // them.
        if (!HasTargetKeyword(cardPlay.Card))
            return Task.CompletedTask;

        GetInternalData<Data>().MarkedCards.Add(cardPlay.Card);

        return Task.CompletedTask;
    }

    public override async Task AfterCardPlayed(
        PlayerChoiceContext context,
        CardPlay cardPlay)
    {
        if (cardPlay.Card.Owner != Owner.Player)
            return;

        if (!GetInternalData<Data>().MarkedCards.Remove(cardPlay.Card))
            return;

        Flash();

        // The clone goes to the bottom of the hand with a 1.5-second horizontal preview. The power
        // stays applied afterwards.
        var copy = cardPlay.Card.CreateClone();

        CardCmd.PreviewCardPileAdd(
            await CardPileCmd.AddGeneratedCardToCombat(
                copy,
                PileType.Hand,
                Owner.Player!,
                CardPilePosition.Bottom),
            duration: 1.5f,
            CardPreviewStyle.HorizontalLayout);
    }

    /// <summary>
    /// A card qualifies only if it is an Attack or a Skill and Cspy appears in either its canonical
    /// keywords or its current keywords.
    /// </summary>
    private static bool HasTargetKeyword(CardModel card)
    {
        if (card == null)
            return false;

        // Card types other than Attack and Skill are rejected before any keyword check.
        if (card.Type != MegaCrit.Sts2.Core.Entities.Cards.CardType.Attack
            && card.Type != MegaCrit.Sts2.Core.Entities.Cards.CardType.Skill)
            return false;

        // Both lists are checked, and each null list counts as not having the keyword. A keyword
        // present in only one list is still enough.
        var hasCanonical = card.CanonicalKeywords != null
            && card.CanonicalKeywords.Any(k => k == MyKeywords.Cspy);

        var hasCurrent = card.Keywords != null
            && card.Keywords.Any(k => k == MyKeywords.Cspy);

        return hasCanonical || hasCurrent;
    }

    private class Data
    {
        public readonly HashSet<CardModel> MarkedCards = [];
    }
}
