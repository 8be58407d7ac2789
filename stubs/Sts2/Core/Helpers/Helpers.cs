// Stand-in for the host game: small helpers (image paths, safe task running, ascension values).
using MegaCrit.Sts2.Core.Entities.Ascension;
using MegaCrit.Sts2.Core.Runs;

namespace MegaCrit.Sts2.Core.Helpers;

public static class ImageHelper
{
    public static string GetImagePath(string path) => "res://images/" + path;
}

public static class TaskHelper
{
    /// <summary>Runs a task without awaiting it; a failure is written to the console instead of thrown.</summary>
    public static void RunSafely(Task task) =>
        task.ContinueWith(t => Console.Error.WriteLine(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
}

public static class AscensionHelper
{
    /// <summary>The first value when the run's ascension reaches the level, else the second.</summary>
    public static int GetValueIfAscension(AscensionLevel level, int ascensionValue, int defaultValue) =>
        (RunManager.Instance.DebugOnlyGetState()?.AscensionLevel ?? 0) >= (int)level ? ascensionValue : defaultValue;
}
