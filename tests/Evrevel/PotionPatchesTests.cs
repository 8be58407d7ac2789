/*
 * Tests for the potion Mlfc creates and the hooks around potion slots, popups and card redraws,
 * all driven through the static Host harness. Each test starts its own EvrevelCharacter run,
 * usually fights a Nibbit, then plays cards, answers choices and uses potions. The assertions read
 * the deck, the hand, the potion slots and the node update counters. The Hand and Procure helpers
 * read the live combat hand and block on the async procure command, so most test bodies stay
 * synchronous.
 */
using EVREVEL.Scripts;
using EVREVEL.Scripts.Cards;
using EVREVEL.Scripts.Potions;
using EVREVEL.Scripts.Relics;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Cards;
using MegaCrit.Sts2.Core.Nodes.Cards.Holders;
using MegaCrit.Sts2.Core.Nodes.Potions;
using MegaCrit.Sts2.Host;
using STS2RitsuLib.Combat.SecondaryResources;

namespace Tests.Evrevel;

public class PotionPatchesTests
{
    /// <summary>
    /// The PlayerCombatState is taken with the null-forgiving operator, so this helper only makes
    /// sense once Host.Fight has started a combat.
    /// </summary>
    private static IReadOnlyList<CardModel> Hand => Host.Player.PlayerCombatState!.Hand.Cards;

    /// <summary>
    /// Waits on PotionCmd.TryToProcure synchronously and casts the procured potion to T, so callers
    /// get the concrete type that popups and discards need.
    /// </summary>
    private static T Procure<T>() where T : PotionModel =>
        (T)PotionCmd.TryToProcure<T>(Host.Player).GetAwaiter().GetResult().potion!;

    [Fact]
    public void MlfcpotionGivesItsSealedCardBackToDeckAndHand()
    {
        Host.StartRun("EvrevelCharacter");
        Host.Fight("Nibbit");
        Host.Hand("Mlfc");
        // Picks an Mlfy that came from the deck, shown by its DeckVersion, and sets its replay
        // count to 2 so the round trip through the potion can be checked for keeping it.
        var sealedCard = Hand.First(c => c is Mlfy { DeckVersion: not null });
        sealedCard.BaseReplayCount = 2;
        // The index is counted over the hand without Mlfc, the card being played, so it points at
        // sealedCard in the list that is offered.
        Host.Choose(Hand.Where(c => c is not Mlfc).ToList().IndexOf(sealedCard));
        Host.Play("Mlfc");
        // While the potion holds the card it is gone from the deck, leaving 3 Mlfy, and Mlfcpotion
        // is the only potion.
        Assert.Equal((3, "Mlfcpotion"), (Host.Player.Deck.Cards.Count(c => c is Mlfy), string.Join(" ", Host.Player.Potions)));
        Assert.Contains("MLFY", string.Join(" ", Host.Player.Potions[0].HoverTips));
        Assert.True(Host.UsePotion("Mlfcpotion", 0));
        // The card comes back as the last hand card with its replay count of 2, and its deck
        // version rejoins the deck, giving 4 Mlfy with the potion used up.
        var back = Hand.Last();
        Assert.True(back is Mlfy { BaseReplayCount: 2 } && Host.Player.Deck.Cards.Contains(back.DeckVersion!));
        Assert.Equal((4, 0), (Host.Player.Deck.Cards.Count(c => c is Mlfy), Host.Player.Potions.Count));
    }

    [Fact]
    public void AnEmptySealAddsNothingAndIsNotUsedOutsideAFight()
    {
        Host.StartRun("EvrevelCharacter");
        // Outside a fight the potion is refused; inside one an empty seal can still be used, and
        // the unchanged deck of 11 and hand of 7 show it added nothing.
        Assert.False(Host.UsePotion("Mlfcpotion"));
        Host.Fight("Nibbit");
        Assert.True(Host.UsePotion("Mlfcpotion", 0));
        Assert.Equal((11, 7), (Host.Player.Deck.Cards.Count, Hand.Count));
    }

    [Fact]
    public void MlfcIsRefusedWithTheSlotsFullReasonUnlessManaIsShort()
    {
        Host.StartRun("EvrevelCharacter");
        Host.Fight("Nibbit");
        var mlfc = Host.Hand("Mlfc")[0];
        // Three procured Mlmy leave no free slot for the potion Mlfc would create.
        for (var i = 0; i < 3; i++) Procure<Mlmy>();
        var reason = Host.Play("Mlfc");
        // The refusal carries the flag and the slots-full dialogue line. Once mana is set to 0,
        // the mana shortage is reported instead and the flag is gone. Mlfc stays in hand both
        // times.
        Assert.Equal((true, "EVREVEL_POTION_SLOTS_FULL"), (reason.HasFlag((UnplayableReason)128), reason.GetPlayerDialogueLine().Key));
        SecondaryResourceCmd.Set(Host.Player, ManaConstants.FullId, 0).GetAwaiter().GetResult();
        reason = Host.Play("Mlfc");
        Assert.Equal((false, "NOT_ENOUGH_RESOURCE"), (reason.HasFlag((UnplayableReason)128), reason.GetPlayerDialogueLine().Key));
        Assert.Contains(mlfc, Hand);
    }

    [Fact]
    public async Task ASealCannotBeDiscardedByAnyPathWhileOtherPotionsCan()
    {
        Host.StartRun("EvrevelCharacter");
        var seal = Procure<Mlfcpotion>();
        var plain = Procure<Mlmy>();
        // Every discard route is tried on the seal: the command, the model's own Discard, the
        // player's internal discard and, below, the popup button.
        await PotionCmd.Discard(seal);
        seal.Discard();
        Host.Player.DiscardPotionInternal(seal, false);
        var popup = new NPotionPopup(seal);
        popup._Ready();
        popup.OnDiscardButtonPressed();
        var plainPopup = new NPotionPopup(plain);
        plainPopup._Ready();
        // Only the plain potion's popup enables discarding, so once it is pressed the seal is the
        // only potion left.
        Assert.Equal((false, true), (popup.DiscardEnabled, plainPopup.DiscardEnabled));
        plainPopup.OnDiscardButtonPressed();
        Assert.Equal([seal], Host.Player.Potions);
    }

    [Fact]
    public async Task MlfcInHandIsRedrawnWhenPotionsAreGotUsedOrDiscarded()
    {
        Host.StartRun("EvrevelCharacter");
        Host.Fight("Nibbit");
        var node = new NCard { Model = Host.Hand("Mlfc")[0] };
        var holder = new NHandCardHolder();
        holder.AddChild(node);
        // Registering the node in the static NCard.OnTable list lets potion events reach it; the
        // finally block removes it so later tests never see it.
        NCard.OnTable.Add(node);
        try
        {
            var plain = Procure<Mlmy>();
            // Procuring redraws the card once and its holder twice. Using a potion adds one more
            // redraw. A procure followed by a discard takes the total from 2 to 5.
            Assert.Equal((1, 2), (node.VisualUpdates, holder.Updates));
            Host.UsePotion("Mlmy", 0);
            Assert.Equal(2, node.VisualUpdates);
            await PotionCmd.Discard(Procure<Mlmy>());
            Assert.Equal(5, node.VisualUpdates);
        }
        finally
        {
            NCard.OnTable.Remove(node);
        }
    }

    [Fact]
    public void ASealProcuredEmptyTakesTheCardMlywKeepsForItsSlot()
    {
        Host.StartRun("EvrevelCharacter");
        Host.Fight("Nibbit");
        // Mlyw keeps a serialized Mldj for slot 0. Using the empty seal in that slot puts the card
        // into hand and deck, 5 Mldj in all, and clears what was stored.
        Host.Player.GetRelic<Mlyw>()!.StoreMlfcPotionCard(0, ModelDb.Card<Mldj>().ToMutable().ToSerializable(), 0);
        Assert.True(Host.UsePotion("Mlfcpotion", 0));
        Assert.Equal((5, true), (Host.Player.Deck.Cards.Count(c => c is Mldj), Hand[^1] is Mldj));
        Assert.Null(Host.Player.GetRelic<Mlyw>()!.GetMlfcPotionCard(0));
    }
}
