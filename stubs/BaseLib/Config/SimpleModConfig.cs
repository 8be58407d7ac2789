// Replacement for the BaseLib mod framework: a config whose settings are the subclass's public read/write properties.
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace BaseLib.Config;

public abstract class SimpleModConfig
{
    /// <summary>The settings: every public instance property of the concrete class that can be read and written.</summary>
    public IEnumerable<PropertyInfo> Settings =>
        GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.CanWrite);

    public JsonObject ToJson()
    {
        var json = new JsonObject();
        foreach (var property in Settings)
        {
            json[property.Name] = JsonSerializer.SerializeToNode(property.GetValue(this), property.PropertyType);
        }
        return json;
    }

    /// <summary>Reads back the values a saved JSON holds; missing or unreadable values keep their defaults.</summary>
    public void LoadJson(string text)
    {
        JsonObject? json;
        try { json = JsonNode.Parse(text) as JsonObject; }
        catch (JsonException) { return; }
        if (json == null) return;
        foreach (var property in Settings)
        {
            if (json[property.Name] is not { } node) continue;
            try { property.SetValue(this, node.Deserialize(property.PropertyType)); }
            catch (Exception e) when (e is JsonException or InvalidOperationException or FormatException) { }
        }
    }
}
