// Replacement for the STS2RitsuLib mod framework: the registration attributes ModTypeDiscoveryHub reads.
using MegaCrit.Sts2.Core.Timeline;

namespace STS2RitsuLib.Interop.AutoRegistration;

/// <summary>Registers the card and puts it into the pool.</summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class RegisterCardAttribute(Type poolType) : Attribute
{
    public Type PoolType { get; } = poolType;
}

[AttributeUsage(AttributeTargets.Class)]
public sealed class RegisterPowerAttribute : Attribute;

[AttributeUsage(AttributeTargets.Class)]
public sealed class RegisterRelicAttribute(Type poolType) : Attribute
{
    public Type PoolType { get; } = poolType;
}

[AttributeUsage(AttributeTargets.Class)]
public sealed class RegisterPotionAttribute(Type poolType) : Attribute
{
    public Type PoolType { get; } = poolType;
}

[AttributeUsage(AttributeTargets.Class)]
public sealed class RegisterMonsterAttribute : Attribute;

/// <summary>Registers the event for every act (its IsAllowed decides where it appears).</summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class RegisterSharedEventAttribute : Attribute;

/// <summary>Registers the encounter and adds it to the act's encounters.</summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class RegisterActEncounterAttribute(Type actType) : Attribute
{
    public Type ActType { get; } = actType;
}

[AttributeUsage(AttributeTargets.Class)]
public sealed class RegisterCharacterAttribute : Attribute;

[AttributeUsage(AttributeTargets.Class)]
public sealed class RegisterStoryAttribute : Attribute;

[AttributeUsage(AttributeTargets.Class)]
public sealed class RegisterEpochAttribute : Attribute;

/// <summary>Puts the epoch into the story at the order given.</summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class RegisterStoryEpochAttribute(Type storyType) : Attribute
{
    public Type StoryType { get; } = storyType;
    public int Order { get; set; }
}

/// <summary>The cards the epoch unlocks.</summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class RegisterEpochCardsAttribute(Type[] cards) : Attribute
{
    public Type[] Cards { get; } = cards;
}

/// <summary>The timeline column the epoch's tile sits in.</summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class AutoTimelineSlotAttribute(EpochEra era) : Attribute
{
    public EpochEra Era { get; } = era;
}

/// <summary>The epoch's tile sits before that era's column.</summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class AutoTimelineSlotBeforeColumnAttribute(EpochEra era) : Attribute
{
    public EpochEra Era { get; } = era;
}

/// <summary>The epoch covers every card of the pool: they stay locked until it is obtained.</summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class RequireAllCardsInPoolAttribute(Type poolType) : Attribute
{
    public Type PoolType { get; } = poolType;
}

/// <summary>The model stays locked until the epoch is obtained.</summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class RequireEpochAttribute(Type epochType) : Attribute
{
    public Type EpochType { get; } = epochType;
}

/// <summary>Finishing a run as this character obtains the epoch.</summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class UnlockEpochAfterRunAsAttribute(Type epochType) : Attribute
{
    public Type EpochType { get; } = epochType;
}

/// <summary>Winning a run as this character obtains the epoch.</summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class UnlockEpochAfterWinAsAttribute(Type epochType) : Attribute
{
    public Type EpochType { get; } = epochType;
}

/// <summary>Elite fights won as this character, over all runs, obtain the epoch.</summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class UnlockEpochAfterEliteVictoriesAttribute(Type epochType, int count) : Attribute
{
    public Type EpochType { get; } = epochType;
    public int Count { get; } = count;
}

/// <summary>Boss fights won as this character, over all runs, obtain the epoch.</summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class UnlockEpochAfterBossVictoriesAttribute(Type epochType, int count) : Attribute
{
    public Type EpochType { get; } = epochType;
    public int Count { get; } = count;
}

/// <summary>A won run at ascension 1 or higher as this character obtains the epoch.</summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class UnlockEpochAfterAscensionOneWinAttribute(Type epochType) : Attribute
{
    public Type EpochType { get; } = epochType;
}

/// <summary>The character's ascension selection shows once the epoch is obtained.</summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class RevealAscensionAfterEpochAttribute(Type epochType) : Attribute
{
    public Type EpochType { get; } = epochType;
}

/// <summary>A card keyword owned by the mod, with its icon.</summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class RegisterOwnedCardKeywordAttribute(string localId) : Attribute
{
    public string LocalId { get; } = localId;
    public string? IconPath { get; set; }
}

/// <summary>A top-bar button driven by the class (an IModTopBarButtonHandler).</summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class RegisterOwnedTopBarButtonAttribute(string id) : Attribute
{
    public string Id { get; } = id;
    public string? IconPath { get; set; }
    public int ButtonOrder { get; set; }
}

/// <summary>The card this starter card becomes when the host transcends it.</summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class RegisterArchaicToothTranscendenceAttribute(Type transcendedCard) : Attribute
{
    public Type TranscendedCard { get; } = transcendedCard;
}

/// <summary>The relic this starter relic becomes when the host refines it.</summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class RegisterTouchOfOrobasRefinementAttribute(Type refinedRelic) : Attribute
{
    public Type RefinedRelic { get; } = refinedRelic;
}
