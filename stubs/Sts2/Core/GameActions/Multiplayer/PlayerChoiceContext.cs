// Stand-in for the host game: player choice contexts, and the chooser that answers selections (set by the example and tests).
namespace MegaCrit.Sts2.Core.GameActions.Multiplayer;

public abstract class PlayerChoiceContext;

/// <summary>A context for hooks that get none from the host.</summary>
public class ThrowingPlayerChoiceContext : PlayerChoiceContext;

/// <summary>A context for choices made outside combat (events, rewards).</summary>
public class BlockingPlayerChoiceContext : PlayerChoiceContext;

/// <summary>
/// Answers every selection the host asks for. Queued answers (option indexes) are used first, one set per
/// selection; with none queued it takes the first allowed options (the minimum count, at least one when allowed).
/// </summary>
public static class PlayerChoices
{
    private static readonly Queue<int[]> Pending = new();

    public static void Answer(params int[] picks) => Pending.Enqueue(picks);

    public static void Clear() => Pending.Clear();

    public static int PendingCount => Pending.Count;

    /// <summary>The options of the last selection asked for, as text.</summary>
    public static IReadOnlyList<string> LastOptions { get; private set; } = [];

    public static List<T> Choose<T>(IReadOnlyList<T> options, int min, int max)
    {
        LastOptions = options.Select(o => o?.ToString() ?? "").ToList();
        max = Math.Min(max, options.Count);
        min = Math.Min(min, max);
        if (Pending.TryDequeue(out var picks))
        {
            var chosen = picks.Where(i => i >= 0 && i < options.Count).Distinct().Take(max).Select(i => options[i]).ToList();
            foreach (var option in options)
            {
                if (chosen.Count >= min) break;
                if (!chosen.Contains(option)) chosen.Add(option);
            }
            return chosen;
        }
        return options.Take(Math.Max(min, Math.Min(1, max))).ToList();
    }
}
