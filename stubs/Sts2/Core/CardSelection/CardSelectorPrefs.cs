// Stand-in for the host game: how a card selection is asked (prompt and how many cards).
using MegaCrit.Sts2.Core.Localization;

namespace MegaCrit.Sts2.Core.CardSelection;

/// <summary>
/// Holds a selection prompt and minimum and maximum counts; the two-argument constructor sets both
/// counts equal.
/// </summary>
public class CardSelectorPrefs(LocString prompt, int minCount, int maxCount)
{
    public CardSelectorPrefs(LocString prompt, int count) : this(prompt, count, count) { }

    public LocString Prompt { get; } = prompt;
    public int MinCount { get; } = minCount;
    public int MaxCount { get; } = maxCount;

    public static LocString DiscardSelectionPrompt => new("card_selection", "TO_DISCARD");
    public static LocString ExhaustSelectionPrompt => new("card_selection", "TO_EXHAUST");
    public static LocString TransformSelectionPrompt => new("card_selection", "TO_TRANSFORM");
    public static LocString EnchantSelectionPrompt => new("card_selection", "TO_ENCHANT");
    public static LocString UpgradeSelectionPrompt => new("card_selection", "TO_UPGRADE");
}
