// Stand-in for the host game: localized text. No tables ship here, so a lookup gives back its key (with any variables added).
namespace MegaCrit.Sts2.Core.Localization;

public class LocString(string table, string key)
{
    /// <summary>Tables a host can fill (table → key → text); empty here.</summary>
    public static Dictionary<string, Dictionary<string, string>> Tables { get; } = new();

    public string Table { get; } = table;

    public string Key { get; } = key;

    private readonly Dictionary<string, object> _variables = new();

    public IReadOnlyDictionary<string, object> Variables => _variables;

    public void Add(string name, int value) => _variables[name] = value;

    public void Add(string name, string value) => _variables[name] = value;

    public bool Exists() => Tables.TryGetValue(Table, out var t) && t.ContainsKey(Key);

    /// <summary>The table's text with {name} variables filled, or the key when no table holds it.</summary>
    public string GetFormattedText()
    {
        var text = Tables.TryGetValue(Table, out var t) && t.TryGetValue(Key, out var s) ? s : Key;
        foreach (var (name, value) in _variables) text = text.Replace("{" + name + "}", value.ToString());
        return text;
    }

    public override string ToString() => GetFormattedText();
}
