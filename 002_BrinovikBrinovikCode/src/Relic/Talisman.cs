/*
 * Counts the owner's cards that leave the exhaust pile, such as those Bathe_Body_And_Mind_Power
 * returns to the draw pile. Every third such move draws one card. The count is saved with the run
 * and shown on the relic.
 */
using BaseLib.Utils;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.Entities.Relics;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Hooks;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Saves.Runs;

using Brinovik.BrinovikCode.Charaters;

namespace Brinovik.BrinovikCode.Relic;

/// <summary>
/// Talisman
/// </summary>
[Pool(typeof(BrinovikRelicPool))]
public class Talisman : BrinovikRelics
{
    public override RelicRarity Rarity => RelicRarity.Ancient;
    public override string PackedIconPath => "res://Brinovik/Images/Relics/Talisman.png";
    protected override string PackedIconOutlinePath => "res://Brinovik/Images/Relics/Talisman.png";
    protected override string BigIconPath => "res://Brinovik/Images/Relics/Talisman.png";

    // Show a counter (0,1,2...) and display it
    public override bool ShowCounter => true;
    public override int DisplayAmount => RecoveredCount;

    // Counter from 0..2
    [SavedProperty]
    public int RecoveredCount { get; set; } = 0;

    public override async Task AfterCardChangedPiles(CardModel card, PileType oldPileType, AbstractModel? source)
    {
        // Cards with another owner stop here, and so does a null card.
        if (card?.Owner != Owner)
            return;

        // Only when a card was recovered from Exhaust pile
        if (oldPileType != PileType.Exhaust || card.Pile?.Type == PileType.Exhaust)
            return;

        // This line is reached only when the card came from Exhaust and is no longer in Exhaust. A
        // card that now has no pile also passes.
        RecoveredCount++;
        // Below 3, only the displayed number is refreshed.
        if (RecoveredCount < 3)
        {
            InvokeDisplayAmountChanged();
            return;
        }

        // Reach 3: reset and draw 1
        RecoveredCount -= 3;
        // The third recovery raises the count from 2 to 3, and subtracting 3 brings it back to 0.
        // The relic then flashes and draws one card for the owner.
        this.Flash();

        var choiceContext = new ThrowingPlayerChoiceContext();
        await CardPileCmd.Draw(choiceContext, 1m, Owner);

        InvokeDisplayAmountChanged();
    }
}
