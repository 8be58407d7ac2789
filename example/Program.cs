// The host example: loads both mods through their [ModInitializer] methods, then runs the steps given on the
// command line (separated by ';') and prints the state after each.
using MegaCrit.Sts2.Core.Logging;
using MegaCrit.Sts2.Core.Modding;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Host;

Logger.Quiet = true;
Host.LoadMods();
// Lists each mod initializer the host ran, so a mod that failed to load shows up as a missing
// line.
foreach (var initializer in ModLoader.Initialized) Console.WriteLine($"initializer run: {initializer}");
foreach (var mod in new[] { "EVREVEL", "Brinovik" })
{
    // A model counts as a mod's content when its type's assembly name equals the mod id.
    var models = ModelDb.All.Where(m => m.GetType().Assembly.GetName().Name == mod).ToList();
    // Prints counts grouped by Kind in alphabetical order, for example "3 card, 5 power, 1 relic".
    Console.WriteLine($"{mod} registered: " + string.Join(", ", models.GroupBy(Kind).OrderBy(g => g.Key).Select(g => $"{g.Count()} {g.Key}")));
}

// Arguments are joined back with spaces and then cut at ';', so "run X 2; fight Y" gives two
// steps; empty and blank steps are dropped, which means words[0] always exists.
var steps = string.Join(' ', args).Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
foreach (var step in steps)
{
    Console.WriteLine($"> {step}");
    var words = step.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    // Keeps the reference to the last offered choices; the check after the switch compares by
    // reference to tell whether this step offered a new choice.
    var choicesBefore = PlayerChoices.LastOptions;
    // Returns null when the word is absent; a word that is not a number makes int.Parse throw a
    // FormatException, which the catch below reports.
    int? Index(int i) => words.Length > i ? int.Parse(words[i]) : null;
    try
    {
        switch (words[0].ToLowerInvariant())
        {
            case "list":
                // The optional second word filters by mod, the third by a prefix of Kind, so "c"
                // matches both card and character.
                foreach (var model in ModelDb.All.Where(m => words.Length < 2 || m.GetType().Assembly.GetName().Name!.Equals(words[1], StringComparison.OrdinalIgnoreCase))
                             .Where(m => words.Length < 3 || Kind(m).StartsWith(words[2], StringComparison.OrdinalIgnoreCase))
                             .OrderBy(Kind).ThenBy(m => m.GetType().Name))
                    Console.WriteLine($"  {Kind(model)} {model.GetType().Name} ({model.Id.Entry})");
                // Steps that end in continue skip the choice and state printout that follows the
                // switch.
                continue;
            case "run": Host.StartRun(words[1], Index(2) ?? 1, Index(3) ?? 0); break;
            case "win": Host.EndRun(true); break;
            case "unlocks": Console.Write(Host.DescribeUnlocks()); continue;
            case "topbar": Console.WriteLine(Host.ClickTopBar(words[1]) ? "  clicked" : "  no such button shown"); break;
            case "nodes": Console.Write(Host.NodeTree(Host.ShowUi())); continue;
            case "ally": Host.AddPlayer(words[1]); break;
            case "fight": Host.Fight(words[1..]); break;
            case "room": Host.ShowRoom(); break;
            case "hand": Host.Hand(words[1..]); break;
            case "play":
                var reason = Host.Play(words[1], Index(2));
                if (reason != 0) Console.WriteLine($"  not played: {reason}");
                break;
            case "choose": Host.Choose(words[1..].Select(int.Parse).ToArray()); break;
            case "end": Host.EndTurn(); break;
            case "potion":
                if (!Host.UsePotion(words[1], Index(2))) Console.WriteLine("  potion not used");
                break;
            case "discard":
                if (!Host.DiscardPotion(words[1])) Console.WriteLine("  potion not discarded");
                break;
            case "relic": Host.ObtainRelic(words[1]); break;
            case "click": Console.WriteLine(Host.RightClickRelic(words[1]) ? "  handled" : "  not handled"); break;
            case "power": Host.ApplyPower(words[1], int.Parse(words[2]), Index(3) ?? 0); break;
            case "damage": Host.Damage(int.Parse(words[1]), Index(2) ?? 0); break;
            case "heal": Host.Heal(int.Parse(words[1])); break;
            case "hp": Host.SetHp(int.Parse(words[1])); break;
            case "event": Host.StartEvent(words[1]); break;
            case "option": Host.ChooseOption(int.Parse(words[1])); break;
            case "rest": Console.WriteLine("  options: " + string.Join(", ", Host.Rest(words.ElementAtOrDefault(1)))); break;
            case "reward": Console.WriteLine(Host.TakeReward(Index(1) ?? 0) ? "  taken" : "  not taken"); break;
            case "reload": Console.WriteLine("  saved: " + string.Join(" | ", Host.ReloadRewards())); break;
            case "setting":
                var setting = Host.Settings.TryGetValue(words[1], out var found) ? found
                    : throw new ArgumentException($"No setting {words[1]}; settings: {string.Join(", ", Host.Settings.Keys)}.");
                // Any value other than "on" (in any letter case) writes false.
                if (words.Length > 2) setting.Write(words[2].Equals("on", StringComparison.OrdinalIgnoreCase));
                Console.WriteLine($"  {words[1]}: {(setting.Read() ? "on" : "off")}");
                break;
            case "shop": Console.WriteLine("  stock: " + string.Join(", ", Host.Shop().Select(c => c.Card))); break;
            case "upgrade":
                // A non-null result from the relic upgrade ends the step; only a null result
                // passes the same word to Host.Upgrade.
                if (Host.UpgradeRelic(words[1]) == null) Host.Upgrade(words[1]);
                break;
            case "state": break;
            default: Console.WriteLine($"  unknown step {words[0]}"); continue;
        }
        if (!ReferenceEquals(choicesBefore, PlayerChoices.LastOptions))
        {
            Console.WriteLine("  last choice offered: " + string.Join(", ", PlayerChoices.LastOptions));
        }
        Console.Write(Host.Describe());
    }
    catch (Exception e) when (e is ArgumentException or InvalidOperationException or FormatException or IndexOutOfRangeException)
    {
        // Only the four listed exception types are reported here; any other exception escapes the
        // loop and ends the run of steps.
        Console.WriteLine($"  error: {e.Message}");
    }
}

// The first matching base type wins, and a model that is none of these is grouped as "other".
static string Kind(AbstractModel model) => model switch
{
    CardModel => "card",
    PowerModel => "power",
    RelicModel => "relic",
    PotionModel => "potion",
    EventModel => "event",
    MonsterModel => "monster",
    EncounterModel => "encounter",
    CharacterModel => "character",
    _ => "other",
};
