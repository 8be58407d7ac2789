/*
 * While Amount is positive, each of the owner's cards that is drawn or enters combat and is not
 * Mlfl-keyworded or already a Mldjlx is discarded from the hand and replaced by a free, upgraded,
 * Exhaust and Ethereal Mldjlx. Amount drops by one at the end of each of the owner's side turns,
 * so the replacing lasts a set number of turns. Separately, each Mlfl card the owner plays raises
 * a saved counter shown in the icon's top-right corner. At ten plays the counter resets and a free
 * upgraded ShivThrowCard is added to the hand. The counter does not depend on Amount.
 */
using Godot;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Cards;
using MegaCrit.Sts2.Core.Models.Characters;
using MegaCrit.Sts2.Core.Models.Powers;
using EVREVEL.Scripts.Cards;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Relics;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using STS2RitsuLib.Combat.Ui.ExtraCornerAmountLabels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.Nodes.CommonUi;
using MegaCrit.Sts2.Core.Runs;
using MegaCrit.Sts2.Core.Saves.Runs;

namespace EVREVEL.Scripts.Powers;

/// <summary>
/// Counter power that transforms the owner's non-Mlfl cards into free Mldjlx copies while Amount is
/// positive, and separately counts Mlfl card plays toward a free upgraded ShivThrowCard.
/// </summary>
[RegisterPower]
public class Mlwxjynl2 : ModPowerTemplate, IPowerExtraIconAmountLabelSpecsProvider
{
    /// <summary>
    /// Saved count of the owner's Mlfl plays since the last ShivThrowCard reward; reaching 10
    /// resets it to 0, so between plays it stays within 0 to 9.
    /// </summary>
    [SavedProperty]
    private int MlflPlayCount { get; set; } = 0;

    /// <summary>
    /// Raised by RefreshCounterDisplay so that the corner label reads MlflPlayCount again.
    /// </summary>
    public event Action? PowerExtraIconAmountLabelsInvalidated;

    public override PowerType Type => PowerType.Buff;
    public override PowerStackType StackType => PowerStackType.Counter;

    public override PowerAssetProfile AssetProfile =>
        new("res://EVREVEL/ui/powers/mlwxjynl.png", "res://EVREVEL/ui/powers/mlwxjynl.png");

    protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
    [
        HoverTipFactory.FromCard<Mldjlx>(true),
        HoverTipFactory.FromCard<ShivThrowCard>(true)
    ];

    /// <summary>
    /// Returns one top-right label in red rich text holding the play count, for example "3" after
    /// three Mlfl plays.
    /// </summary>
    public IReadOnlyList<ExtraIconAmountLabelSpec> GetPowerExtraIconAmountLabelSpecs()
    {
        return
        [
            ExtraIconAmountLabelSpec.RichText(
                ExtraIconAmountLabelCorner.TopRight,
                $"[color=red]{MlflPlayCount}[/color]"
            )
        ];
    }

    private void RefreshCounterDisplay()
    {
        PowerExtraIconAmountLabelsInvalidated?.Invoke();
        Flash();
    }

    /// <summary>
    /// Applying +1 and then -1 leaves Amount unchanged (2 goes to 3 and back to 2), but the amount
    /// passes through the power-apply path twice.
    /// </summary>
    private async Task ForceRefreshUI(PlayerChoiceContext choiceContext)
    {
        await PowerCmd.Apply<Mlwxjynl2>(choiceContext, Owner, 1, Owner, null);
        await PowerCmd.Apply<Mlwxjynl2>(choiceContext, Owner, -1, Owner, null);
    }

    private async Task DoAddMlqzzsUpgradedAndSetFree(PlayerChoiceContext choiceContext)
    {
        var player = Owner.Player;
        if (player == null) return;

        await CardPileCmd.AddToCombatAndPreview<ShivThrowCard>(
            new[] { Owner }, PileType.Hand, 1, player);

        // The card just added is taken to be the last card in the hand; if the last card is
        // anything else, nothing is upgraded or made free.
        var handCards = PileType.Hand.GetPile(player).Cards;
        var newCard = handCards.LastOrDefault();

        if (newCard is ShivThrowCard mlqzzs)
        {
            if (!mlqzzs.IsUpgraded)
            {
                CardCmd.Upgrade(mlqzzs, CardPreviewStyle.MessyLayout);
            }
            mlqzzs.EnergyCost.SetThisTurnOrUntilPlayed(0);
        }
    }

    private void NotifyMlflCardPlayed(PlayerChoiceContext choiceContext)
    {
        MlflPlayCount++;
        RefreshCounterDisplay();
        ForceRefreshUI(choiceContext);

        // Example: the tenth Mlfl play brings the count to 10, the count resets to 0 and the
        // display refreshes. The ShivThrowCard is then added through TaskHelper.RunSafely, because
        // this method is synchronous.
        if (MlflPlayCount >= 10)
        {
            MlflPlayCount = 0;
            RefreshCounterDisplay();
            ForceRefreshUI(choiceContext);

            TaskHelper.RunSafely(DoAddMlqzzsUpgradedAndSetFree(choiceContext));
        }
    }

    public override Task BeforeCardPlayed(CardPlay cardPlay)
    {
        // Only the owning player's cards count, and the keyword test reads CanonicalKeywords,
        // where a null list counts as no Mlfl.
        if (cardPlay.Card.Owner != Owner.Player) return Task.CompletedTask;

        bool hasMlfl = cardPlay.Card.CanonicalKeywords?.Contains(MyKeywords.Mlfl) == true;

        if (hasMlfl)
        {
            // This hook gets no choice context, so a new one is built for the counter path.
            var dummyContext = new ThrowingPlayerChoiceContext();
            NotifyMlflCardPlayed(dummyContext);
        }

        return Task.CompletedTask;
    }

    public override async Task AfterCardEnteredCombat(CardModel card)
    {
        // A Mldjlx card, including one this power has just added, is never replaced. Nothing is
        // replaced once Amount reaches 0, and Mlfl cards are always kept.
        if (card.Owner != Owner.Player) return;
        if (card is Mldjlx) return;
        if (Amount <= 0) return;

        bool hasMlfl = card.CanonicalKeywords?.Contains(MyKeywords.Mlfl) == true;
        if (hasMlfl) return;

        var dummyContext = new ThrowingPlayerChoiceContext();
        await TransformSingleCard(dummyContext, card);
    }

    public override async Task AfterCardDrawn(PlayerChoiceContext choiceContext, CardModel card, bool fromHandDraw)
    {
        if (card.Owner != Owner.Player) return;
        if (card is Mldjlx) return;
        if (Amount <= 0) return;

        bool hasMlfl = card.CanonicalKeywords?.Contains(MyKeywords.Mlfl) == true;
        if (hasMlfl) return;

        await TransformSingleCard(choiceContext, card);
    }

    private async Task TransformSingleCard(PlayerChoiceContext choiceContext, CardModel card)
    {
        var player = Owner.Player;
        if (player == null) return;
        // Only a card that is in the hand at this point is replaced; a card entering combat into
        // another pile is left alone.
        if (card.Pile?.Type != PileType.Hand) return;

        // The original is discarded before one Mldjlx is added, so the hand size stays the same.
        await CardCmd.Discard(choiceContext, card);

        await CardPileCmd.AddToCombatAndPreview<Mldjlx>(
            new[] { Owner }, PileType.Hand, 1, Owner.Player);

        var handCardsAfter = PileType.Hand.GetPile(player).Cards;
        var newCard = handCardsAfter.LastOrDefault();

        if (newCard is Mldjlx mldjlx)
        {
            if (!mldjlx.IsUpgraded)
            {
                CardCmd.Upgrade(mldjlx, CardPreviewStyle.MessyLayout);
            }

            // Upgrade, Exhaust and Ethereal are each applied only if missing. Each copy ends
            // upgraded, costs 0 until played or until the turn ends, and is exhausting and
            // ethereal.
            mldjlx.EnergyCost.SetThisTurnOrUntilPlayed(0);

            if (!mldjlx.Keywords.Contains(CardKeyword.Exhaust))
            {
                CardCmd.ApplyKeyword(mldjlx, CardKeyword.Exhaust);
            }
            if (!mldjlx.Keywords.Contains(CardKeyword.Ethereal))
            {
                CardCmd.ApplyKeyword(mldjlx, CardKeyword.Ethereal);
            }
        }
    }

    public override async Task AfterSideTurnEnd(PlayerChoiceContext choiceContext, CombatSide side, IEnumerable<Creature> participants)
    {
        if (side != Owner.Side) return;

        // Example: applied with 2 during a turn, Amount becomes 1 at that turn's end and 0 at the
        // next. Cards are replaced for the rest of the first turn and through the second.
        if (Amount > 0)
        {
            await PowerCmd.Decrement(this);
        }
    }
}
