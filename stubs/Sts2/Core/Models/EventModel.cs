// Stand-in for the host game: the event model (pages of text with options, chosen one at a time).
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Events;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Runs;

namespace MegaCrit.Sts2.Core.Models;

public abstract class EventModel : AbstractModel
{
    public Player Owner { get; internal set; } = null!;

    /// <summary>The options on the current page.</summary>
    public IReadOnlyList<EventOption> CurrentOptions { get; private set; } = [];

    public LocString? Description { get; private set; }

    public bool IsFinished { get; private set; }

    public virtual bool IsAllowed(IRunState runState) => true;

    public virtual Task AfterEventStarted() => Task.CompletedTask;

    protected abstract IReadOnlyList<EventOption> GenerateInitialOptions();

    public LocString L10NLookup(string key) => new("events", key);

    public string InitialOptionKey(string option) => $"{Id.Entry}.pages.INITIAL.options.{option}";

    public void SetEventState(LocString description, IEnumerable<EventOption> options)
    {
        Description = description;
        CurrentOptions = [.. options];
    }

    public void SetEventFinished(LocString description)
    {
        Description = description;
        CurrentOptions = [];
        IsFinished = true;
    }

    /// <summary>Starts the event for a player: the first page's options, then AfterEventStarted.</summary>
    public async Task Begin(Player player)
    {
        Owner = player;
        Description = L10NLookup($"{Id.Entry}.pages.INITIAL.description");
        CurrentOptions = GenerateInitialOptions();
        await AfterEventStarted();
    }

    /// <summary>Chooses an option of the current page.</summary>
    public Task Choose(int index)
    {
        if (IsFinished) throw new InvalidOperationException($"{Id.Entry} is finished.");
        if (index < 0 || index >= CurrentOptions.Count)
            throw new ArgumentOutOfRangeException(nameof(index), $"{Id.Entry} has {CurrentOptions.Count} options.");
        return CurrentOptions[index].OnChosen();
    }

    public EventModel ToMutable() => (EventModel)CreateMutable();
}
