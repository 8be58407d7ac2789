/*
 * This single-stack buff shows a Chance value: 10% plus 1% per card in the owner's exhaust pile,
 * capped at 100%. Each card the owner starts playing is marked before play. When a marked card
 * finishes, a rupture triggers with count 1, then Chance is rolled. On success, the whole exhaust
 * pile moves into the draw pile, the pile is shuffled, and CsedxtTentacleTransformer runs, with
 * the subclass choosing whether its output is upgraded. Chance is recomputed on apply, on pile
 * changes and after a return.
 */
using Godot;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.Nodes;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Cards;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.Sounds;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Powers;

public abstract class CsedxtpowerBase : ModPowerTemplate
{
    /// <summary>
    /// Count passed to RuptureHelper.TriggerRupture after each marked play.
    /// </summary>
    private const int ResolveExhaustCount = 1;
    private const string ChanceVarName = "Chance";
    private const int BaseChancePercent = 10;
    private const int ChancePerExhaustedCard = 1;
    private const int MaxChancePercent = 100;
    private sealed class Data
    {
        /// <summary>
        /// Pairs the before-play and after-play hooks, so only plays that began while this power
        /// was active can trigger it.
        /// </summary>
        public readonly HashSet<CardModel> MarkedCards = [];
    }

    public override PowerType Type => PowerType.Buff;
    public override PowerStackType StackType => PowerStackType.Single;
    /// <summary>
    /// Starts at 0 and is set to the real value once the power is applied.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars => [new DynamicVar(ChanceVarName, 0M)];

    protected abstract bool TransformIntoUpgradedStarterCards { get; }

    public override PowerAssetProfile AssetProfile => new(
        "res://EVREVEL/ui/powers/csedxtpower.png",
        "res://EVREVEL/ui/powers/csedxtpower.png"
    );

    protected override object InitInternalData() => new Data();

    public override Task AfterApplied(Creature? applier, CardModel? cardSource)
    {
        RefreshChanceVar();
        return Task.CompletedTask;
    }

    public override Task AfterCardChangedPiles(CardModel card, PileType oldPileType, AbstractModel? clonedBy)
    {
        // Refreshes when any of the owner's cards moves, or when any card enters or leaves an
        // exhaust pile.
        if (card.Owner == Owner.Player || oldPileType == PileType.Exhaust || card.Pile?.Type == PileType.Exhaust)
        {
            RefreshChanceVar();
        }

        return Task.CompletedTask;
    }

    public override Task BeforeCardPlayed(CardPlay cardPlay)
    {
        if (cardPlay.Card.Owner == Owner.Player)
        {
            GetInternalData<Data>().MarkedCards.Add(cardPlay.Card);
        }

        return Task.CompletedTask;
    }

    public override async Task AfterCardPlayed(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // Remove returns false for unmarked cards, which both filters them out and clears the mark
        // in one step.
        if (cardPlay.Card.Owner != Owner.Player || !GetInternalData<Data>().MarkedCards.Remove(cardPlay.Card))
        {
            return;
        }

        await RuptureHelper.TriggerRupture(choiceContext, Owner.Player!, ResolveExhaustCount, cardPlay.Card, false);
        await TryReturnExhaustedCards(choiceContext);
    }

    private async Task TryReturnExhaustedCards(PlayerChoiceContext choiceContext)
    {
        var player = Owner.Player;
        if (player == null)
        {
            return;
        }

        var chancePercent = GetCurrentChancePercent();
        // For example, 25 exhausted cards give 35%, so rolls 0 to 34 succeed.
        if (chancePercent <= 0 || player.RunState.Rng.CombatCardGeneration.NextInt(100) >= chancePercent)
        {
            return;
        }

        // Copied to a list because each Add changes the exhaust pile while it is being walked.
        var cardsToReturn = player.PlayerCombatState.ExhaustPile.Cards.ToList();
        if (cardsToReturn.Count == 0)
        {
            return;
        }

        Flash();
        PlaySmokeVfx();

        foreach (var card in cardsToReturn)
        {
            await CardPileCmd.Add(card, PileType.Draw);
        }

        await CardPileCmd.Shuffle(choiceContext, player);
        await CsedxtTentacleTransformer.TransformAll(choiceContext, player, TransformIntoUpgradedStarterCards);
        // Recomputes Chance from the exhaust pile as it stands after the return and the transform.
        RefreshChanceVar();
    }

    private int GetCurrentChancePercent()
    {
        var player = Owner.Player;
        if (player == null)
        {
            return 0;
        }

        var exhaustedCount = player.PlayerCombatState.ExhaustPile.Cards.Count;
        // For example, 0 exhausted cards give 10%, while 95 cards give 105%, which is capped to
        // 100%.
        return Math.Min(
            MaxChancePercent,
            BaseChancePercent + (exhaustedCount * ChancePerExhaustedCard));
    }

    private void RefreshChanceVar()
    {
        DynamicVars[ChanceVarName].BaseValue = GetCurrentChancePercent();
    }

    private static void PlaySmokeVfx()
    {
        var smokeColor = new Color("aa44ff");
        var smoke = NSmokyVignetteVfx.Create(smokeColor, smokeColor);
        if (smoke != null)
        {
            // The smoke is shown only when Create returned a node and a run instance exists.
            NRun.Instance?.GlobalUi.AddChildSafely(smoke);
        }
    }
}
