// Stand-in for the host game: one option of an event page.
using MegaCrit.Sts2.Core.Models;

namespace MegaCrit.Sts2.Core.Events;

public class EventOption(EventModel eventModel, Func<Task> onChosen, string textKey)
{
    public EventModel Event { get; } = eventModel;

    public string TextKey { get; } = textKey;

    public Func<Task> OnChosen { get; } = onChosen;

    public override string ToString() => TextKey;
}
