// Stand-in for the host game: hover tips (title and text shown over a card, power or relic). Data only, nothing is drawn.
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;

namespace MegaCrit.Sts2.Core.HoverTips;

public interface IHoverTip
{
    string Title { get; }
    string Description { get; }
}

public class HoverTip : IHoverTip
{
    public HoverTip(LocString title, LocString description)
    {
        Title = title.GetFormattedText();
        Description = description.GetFormattedText();
    }

    public HoverTip(AbstractModel source, string description)
    {
        Title = source.Id.Entry;
        Description = description;
        Source = source;
    }

    public AbstractModel? Source { get; }
    public string Title { get; }
    public string Description { get; }

    public override string ToString() => Title;
}

/// <summary>The game's fixed glossary tips.</summary>
public static class StaticHoverTip
{
    public static object Retain { get; } = "RETAIN";
    public static object Fatal { get; } = "FATAL";
    public static object Draw { get; } = "DRAW";
    public static object Energy { get; } = "ENERGY";
}

public static class HoverTipFactory
{
    private static IHoverTip Of(string table, string entry) =>
        new HoverTip(new LocString(table, entry + ".title"), new LocString(table, entry + ".description"));

    public static IHoverTip FromPower<T>() where T : PowerModel => Of("powers", ModelDb.Power<T>().Id.Entry);

    public static IHoverTip FromCard<T>(bool showDynamicValues = true) where T : CardModel => FromCard(ModelDb.Card<T>());

    public static IHoverTip FromCard(CardModel card) => Of("cards", card.Id.Entry);

    public static IEnumerable<IHoverTip> FromCardWithCardHoverTips<T>() where T : CardModel =>
        [FromCard<T>(), .. ModelDb.Card<T>().HoverTips];

    public static IHoverTip FromPotion<T>() where T : PotionModel => Of("potions", ModelDb.Potion<T>().Id.Entry);

    public static IHoverTip FromKeyword(CardKeyword keyword) => Of("card_keywords", keyword.ToString().ToUpperInvariant());

    public static IHoverTip Static(object tip, params DynamicVar[] vars) => Of("static_hover_tips", tip.ToString()!);

    public static IHoverTip ForEnergy(AbstractModel source) => Of("static_hover_tips", "ENERGY");
}
