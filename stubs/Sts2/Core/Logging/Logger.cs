// Stand-in for the host game: its logger, writing to the console.
namespace MegaCrit.Sts2.Core.Logging;

public class Logger(string name)
{
    public string Name { get; } = name;

    public static bool Quiet { get; set; }

    public void Info(string message) => Write("INFO", message);
    public void Warn(string message) => Write("WARN", message);
    public void Error(string message) => Write("ERROR", message);
    public void Debug(string message) => Write("DEBUG", message);

    private void Write(string level, string message)
    {
        if (!Quiet) Console.WriteLine($"[{Name}] {level}: {message}");
    }
}
