/*
 * Does two things for its owner's player. While Amount > 0, each of their cards that reaches the
 * hand by draw or by entering combat, unless it is Mldjlx or has the Mlfl keyword, is discarded
 * and replaced by a Mldjlx that costs 0 this turn and has Exhaust and Ethereal. Separately, plays
 * of their Mlfl cards are counted in a saved property and shown as a red corner label; at 10 the
 * count resets and a free ShivThrowCard is added. That count does not depend on Amount. One stack
 * is lost at each end of the owner's side turn.
 */
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Hooks;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Saves.Runs;
using STS2RitsuLib.Combat.Ui.ExtraCornerAmountLabels;
using System.Collections.Generic;
using System.Threading.Tasks;
using EVREVEL.Scripts.Cards;
using EVREVEL.Scripts.Keywords;
using System.Linq;

namespace EVREVEL.Scripts.Powers;

[RegisterPower]
public class Mlwxjynl : ModPowerTemplate, IPowerExtraIconAmountLabelSpecsProvider
{
    public override PowerType Type => PowerType.Buff;
    public override PowerStackType StackType => PowerStackType.Counter;
    public override PowerAssetProfile AssetProfile => new PowerAssetProfile
    (
        "res://EVREVEL/ui/powers/mlwxjynl.png",
        "res://EVREVEL/ui/powers/mlwxjynl.png"
    );

    protected override IEnumerable<IHoverTip> AdditionalHoverTips => 
    [
        HoverTipFactory.FromCard<Mldjlx>(false),
        HoverTipFactory.FromCard<ShivThrowCard>(false)
    ];

    /// <summary>
    /// Raised by RefreshCounterDisplay so that listeners re-read GetPowerExtraIconAmountLabelSpecs.
    /// </summary>
    public event System.Action? PowerExtraIconAmountLabelsInvalidated;

    /// <summary>
    /// Saved with the power, so the play count carries over when a run is saved and loaded.
    /// </summary>
    [SavedProperty]
    private int MlflPlayCount { get; set; }

    /// <summary>
    /// Returns a single bottom-right label holding the count wrapped in BBCode red.
    /// </summary>
    public IReadOnlyList<ExtraIconAmountLabelSpec> GetPowerExtraIconAmountLabelSpecs()
    {
        return new[]
        {
            ExtraIconAmountLabelSpec.RichText(
                ExtraIconAmountLabelCorner.BottomRight,
                $"[color=red]{MlflPlayCount}[/color]")
        };
    }

    private void RefreshCounterDisplay()
    {
        PowerExtraIconAmountLabelsInvalidated?.Invoke();
        Flash();
    }

    /// <summary>
    /// The +1 and −1 applies cancel, so Amount ends where it started. Only the side effects of two
    /// amount changes remain.
    /// </summary>
    private async Task ForceRefreshUI(PlayerChoiceContext choiceContext)
    {
        await PowerCmd.Apply<Mlwxjynl>(choiceContext, Owner, 1m, Owner, null);
        await PowerCmd.Apply<Mlwxjynl>(choiceContext, Owner, -1m, Owner, null);
    }

    private async Task DoAddMlqzzsAndSetFree(PlayerChoiceContext choiceContext)
    {
        var player = Owner.Player;
        if (player == null) return;

        await CardPileCmd.AddToCombatAndPreview<ShivThrowCard>(
            new[] { Owner }, PileType.Hand, 1, player, CardPilePosition.Top);

        // Takes the last hand card as the one just added; if it is not ShivThrowCard, no cost is set.
        var handCards = PileType.Hand.GetPile(player).Cards;
        var newCard = handCards.LastOrDefault();
        if (newCard is ShivThrowCard mlqzzs)
        {
            // The zero cost lasts for this turn or until the card is played.
            mlqzzs.EnergyCost.SetThisTurnOrUntilPlayed(0);
        }
    }

    private void NotifyMlflCardPlayed(PlayerChoiceContext choiceContext)
    {
        MlflPlayCount++;
        RefreshCounterDisplay();
        ForceRefreshUI(choiceContext);

        // Every tenth Mlfl card played resets the counter and adds a free ShivThrowCard.
        if (MlflPlayCount >= 10)
        {
            MlflPlayCount = 0;
            RefreshCounterDisplay();
            ForceRefreshUI(choiceContext);
            
            // NotifyMlflCardPlayed is synchronous, so adding the card is handed to
            // TaskHelper.RunSafely rather than awaited.
            MegaCrit.Sts2.Core.Helpers.TaskHelper.RunSafely(DoAddMlqzzsAndSetFree(choiceContext));
        }
    }

    public override Task BeforeCardPlayed(CardPlay cardPlay)
    {
        if (cardPlay.Card.Owner != Owner.Player)
            return Task.CompletedTask;

        // A null CanonicalKeywords counts as having no Mlfl keyword. Plays by other players' cards
        // are ignored before this check.
        bool hasMlfl = cardPlay.Card.CanonicalKeywords != null && cardPlay.Card.CanonicalKeywords.Contains(MyKeywords.Mlfl);
        if (hasMlfl)
        {
            var ctx = new ThrowingPlayerChoiceContext();
            NotifyMlflCardPlayed(ctx);
        }
        return Task.CompletedTask;
    }

    public override async Task AfterCardEnteredCombat(CardModel card)
    {
        if (card.Owner != Owner.Player)
            return;
        // Skipping Mldjlx keeps the cards created by TransformSingleCard from being transformed
        // again as they enter combat.
        if (card is Mldjlx)
            return;
        if (Amount <= 0)
            return;

        bool hasMlfl = card.CanonicalKeywords != null && card.CanonicalKeywords.Contains(MyKeywords.Mlfl);
        if (hasMlfl)
            return;

        var choiceContext = new ThrowingPlayerChoiceContext();
        await TransformSingleCard(choiceContext, card);
    }

    public override async Task AfterCardDrawn(PlayerChoiceContext choiceContext, CardModel card, bool fromHandDraw)
    {
        if (card.Owner != Owner.Player)
            return;

        if (card is Mldjlx)
            return;

        if (Amount <= 0)
            return;

        bool hasMlfl = card.CanonicalKeywords != null && card.CanonicalKeywords.Contains(MyKeywords.Mlfl);
        if (hasMlfl)
            return;

        await TransformSingleCard(choiceContext, card);
    }

    /// <summary>
    /// Acts only on cards currently in the hand, so a card entering any other pile is left alone.
    /// The original is discarded, not destroyed, and the new Mldjlx is taken to be the last card in
    /// the hand.
    /// </summary>
    private async Task TransformSingleCard(PlayerChoiceContext choiceContext, CardModel card)
    {
        var player = Owner.Player;
        if (player == null) return;
        if (card.Pile?.Type != PileType.Hand) return;

        await CardCmd.Discard(choiceContext, card);
        await CardPileCmd.AddToCombatAndPreview<Mldjlx>(
            new[] { Owner }, PileType.Hand, 1, Owner.Player, CardPilePosition.Top);

        var handCardsAfter = PileType.Hand.GetPile(player).Cards;
        var newCard = handCardsAfter.LastOrDefault();
        if (newCard is Mldjlx mldjlx)
        {
            mldjlx.EnergyCost.SetThisTurnOrUntilPlayed(0);
            // Each keyword is applied only when it is missing, so a Mldjlx that already has it
            // does not receive it twice.
            if (!mldjlx.Keywords.Contains(CardKeyword.Exhaust))
                CardCmd.ApplyKeyword(mldjlx, CardKeyword.Exhaust);
            if (!mldjlx.Keywords.Contains(CardKeyword.Ethereal))
                CardCmd.ApplyKeyword(mldjlx, CardKeyword.Ethereal);
        }
    }

    public override async Task AfterSideTurnEnd(PlayerChoiceContext choiceContext, CombatSide side, IEnumerable<Creature> participants)
    {
        if (side != Owner.Side) return;
        if (Amount > 0)
        {
            // One stack is lost per end of the owner's side turn, so 3 stacks keep the
            // transformation active through three of those turn ends.
            await PowerCmd.Decrement(this);
        }
    }
}
