// Stand-in for the host game: saving: preferences, the saved-property marker, and a card's saved form.
using System.Reflection;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Settings;

namespace MegaCrit.Sts2.Core.Saves
{
    public class PrefsSave
    {
        public FastModeType FastMode { get; set; } = FastModeType.Normal;
    }

    public class SaveManager
    {
        public static SaveManager Instance { get; } = new();

        public PrefsSave PrefsSave { get; } = new();
    }
}

namespace MegaCrit.Sts2.Core.Saves.Runs
{
    /// <summary>Marks a model property whose value is saved with the model and restored on load.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class SavedPropertyAttribute : Attribute;

    /// <summary>A card's saved form: its type, upgrades, keywords and [SavedProperty] values.</summary>
    public class SerializableCard
    {
        public string TypeName { get; set; } = "";
        public int UpgradeLevel { get; set; }
        public List<CardKeyword> Keywords { get; set; } = [];
        public Dictionary<string, string> SavedProperties { get; set; } = new();

        public static IEnumerable<PropertyInfo> SavedPropertiesOf(Type type) =>
            type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(p => p.GetCustomAttribute<SavedPropertyAttribute>() != null && p.CanRead && p.CanWrite);

        public static SerializableCard From(CardModel card) => new()
        {
            TypeName = card.GetType().AssemblyQualifiedName!,
            UpgradeLevel = card.UpgradeLevel,
            Keywords = [.. card.Keywords],
            SavedProperties = SavedPropertiesOf(card.GetType())
                .ToDictionary(p => p.Name, p => Convert.ToString(p.GetValue(card), System.Globalization.CultureInfo.InvariantCulture) ?? ""),
        };

        /// <summary>A new card of the saved type with the saved properties set, then the saved upgrades and keywords.</summary>
        public CardModel ToCard()
        {
            var type = Type.GetType(TypeName) ?? throw new TypeLoadException(TypeName);
            var card = ((CardModel)ModelDb.Get(type)).ToMutable();
            foreach (var property in SavedPropertiesOf(type))
            {
                if (SavedProperties.TryGetValue(property.Name, out var text))
                    property.SetValue(card, Convert.ChangeType(text, property.PropertyType, System.Globalization.CultureInfo.InvariantCulture));
            }
            for (var i = 0; i < UpgradeLevel; i++) card.UpgradeInternal();
            foreach (var keyword in Keywords) card.AddKeyword(keyword);
            return card;
        }
    }
}
