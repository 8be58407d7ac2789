// Stand-in for the host game: the host's own driver, used by the example and the tests (load mods, start runs, fight, play, ...).
using System.Reflection;
using System.Text;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Modding;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.MonsterMoves.Intents;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Potions;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Rewards;
using MegaCrit.Sts2.Core.Rooms;
using MegaCrit.Sts2.Core.Runs;
using MegaCrit.Sts2.Core.ValueProps;

namespace MegaCrit.Sts2.Host;

public static partial class Host
{
    /// <summary>The frameworks, then the two mods, in load order.</summary>
    public static readonly string[] ModAssemblies = ["BaseLib", "STS2RitsuLib", "EVREVEL", "Brinovik"];

    /// <summary>Loads the frameworks and mods (once) through their initializers.</summary>
    public static void LoadMods()
    {
        lock (ModAssemblies) ModLoader.Load(ModAssemblies.Select(Assembly.Load).ToArray());
    }

    public static RunState Run => RunManager.Instance.State ?? throw new InvalidOperationException("No run; start one first.");

    public static Player Player => Run.Players[0];

    public static CombatState Combat => CombatManager.Instance.State is { } s && CombatManager.Instance.IsInProgress
        ? s : throw new InvalidOperationException("No fight in progress.");

    public static T Model<T>(string name) where T : AbstractModel =>
        ModelDb.FindByName(name) as T ?? throw new ArgumentException($"No {typeof(T).Name.Replace("Model", "").ToLowerInvariant()} named {name}.");

    private static void Await(Task task) => task.GetAwaiter().GetResult();

    /// <summary>The first model of the named type (class name, any case) among the items.</summary>
    private static T? Named<T>(IEnumerable<T> items, string name) where T : AbstractModel =>
        items.FirstOrDefault(m => m.GetType().Name.Equals(name, StringComparison.OrdinalIgnoreCase));

    /// <summary>Starts a run as the character (its starting HP, gold, deck and relics), at the ascension level.</summary>
    public static Player StartRun(string character, int seed = 1, int ascension = 0)
    {
        LoadMods();
        var player = RunManager.Instance.StartRun(Model<CharacterModel>(character), seed).GetAwaiter().GetResult();
        Run.AscensionLevel = ascension;
        return player;
    }

    /// <summary>Another player (co-op ally) joins the run as the character.</summary>
    public static Player AddPlayer(string character) =>
        RunManager.Instance.AddPlayer(Model<CharacterModel>(character)).GetAwaiter().GetResult();

    /// <summary>
    /// Enters a combat room with the named monsters (a monster room, or the room type named first: Elite, Boss),
    /// or with the named encounter's monsters.
    /// </summary>
    public static CombatState Fight(params string[] names)
    {
        if (names.Length == 1 && ModelDb.FindByName(names[0]) is EncounterModel encounter)
        {
            Await(RunManager.Instance.EnterRoom(new CombatRoom(encounter.RoomType, encounter)));
        }
        else
        {
            var typed = names.Length > 1 && Enum.GetNames<RoomType>().Contains(names[0], StringComparer.OrdinalIgnoreCase);
            var monsters = names.Skip(typed ? 1 : 0).Select(Model<MonsterModel>).ToList();
            Await(RunManager.Instance.EnterRoom(new CombatRoom(typed ? Enum.Parse<RoomType>(names[0], true) : RoomType.Monster), monsters));
        }
        return CombatManager.Instance.State!;
    }

    /// <summary>
    /// Shows the combat room (nothing is drawn): NCombatRoom.Instance holds a node per creature of the fight in
    /// progress and of the fights after, so code that places or animates creature nodes runs. Null hides it again.
    /// </summary>
    public static NCombatRoom ShowRoom()
    {
        var room = new NCombatRoom();
        NCombatRoom.Instance = room;
        if (CombatManager.Instance.IsInProgress)
        {
            foreach (var creature in Combat.Creatures) room.AddChild(new NCreature { Entity = creature });
        }
        return room;
    }

    /// <summary>Puts new cards of the named types into the hand.</summary>
    public static List<CardModel> Hand(params string[] names)
    {
        var cards = new List<CardModel>();
        foreach (var name in names)
        {
            var card = Combat.CreateCard(Model<CardModel>(name), Player);
            Await(CardPileCmd.AddGeneratedCardToCombat(card, PileType.Hand, Player));
            cards.Add(card);
        }
        return cards;
    }

    /// <summary>The creature at an index: 0 is the player, 1.. the enemies in order, -1.. the allies (other players) in order.</summary>
    public static Creature? Target(int? index) =>
        index is null ? null : index == 0 ? Player.Creature
        : index < 0 ? Run.Players.ElementAtOrDefault(-index.Value)?.Creature : Combat.Enemies.ElementAtOrDefault(index.Value - 1);

    /// <summary>Plays the first hand card of the named type on the target; the reasons it could not be played, if any.</summary>
    public static UnplayableReason Play(string name, int? target = null)
    {
        var card = Named(PileType.Hand.GetPile(Player).Cards, name)
                   ?? throw new ArgumentException($"No {name} in hand.");
        return Play(card, target);
    }

    public static UnplayableReason Play(CardModel card, int? target = null) =>
        CombatManager.Instance.PlayCard(card, Target(target)).GetAwaiter().GetResult();

    /// <summary>Ends the player's turn: the monsters act, then the next turn starts.</summary>
    public static void EndTurn() => Await(CombatManager.Instance.EndPlayerTurn());

    /// <summary>Queues answers (option indexes) for the next selection.</summary>
    public static void Choose(params int[] picks) => PlayerChoices.Answer(picks);

    public static RelicModel ObtainRelic(string name) => RelicCmd.Obtain(Model<RelicModel>(name), Player).GetAwaiter().GetResult();

    public static PowerModel? ApplyPower(string name, int amount, int target = 0) =>
        PowerCmd.Apply(new ThrowingPlayerChoiceContext(), Model<PowerModel>(name), Target(target)!, amount, Player.Creature)
            .GetAwaiter().GetResult();

    /// <summary>Uses the named potion on the target: the first one held, else one got into a free slot; false when it could not be had or used.</summary>
    public static bool UsePotion(string name, int? target = null)
    {
        var model = Model<PotionModel>(name);
        var potion = Player.Potions.FirstOrDefault(p => p.GetType() == model.GetType());
        if (potion == null)
        {
            var procured = PotionCmd.TryToProcure(model, Player).GetAwaiter().GetResult();
            if (!procured.success) return false;
            potion = procured.potion!;
        }
        return CombatManager.Instance.UsePotion(potion, CombatManager.Instance.IsInProgress ? Target(target) : Player.Creature)
            .GetAwaiter().GetResult();
    }

    /// <summary>Discards the first held potion of that name with its popup's Discard button, as a player does; false when none is held or it stays.</summary>
    public static bool DiscardPotion(string name)
    {
        var potion = Named(Player.Potions, name);
        if (potion == null) return false;
        var popup = new NPotionPopup(potion);
        popup._Ready();
        if (popup.DiscardEnabled) popup.OnDiscardButtonPressed();
        return !Player.Potions.Contains(potion);
    }

    /// <summary>Unblockable damage from no one to the target (0 the player), as an event or a trap deals it, in or out of a fight.</summary>
    public static void Damage(int amount, int target = 0) =>
        Await(CreatureCmd.Damage(new ThrowingPlayerChoiceContext(), target == 0 ? Player.Creature : Target(target)!, amount,
            ValueProp.Unblockable | ValueProp.Unpowered, dealer: null));

    /// <summary>Heals the player, as an event does.</summary>
    public static void Heal(int amount) => Await(CreatureCmd.Heal(Player.Creature, amount));

    /// <summary>Sets the player's current HP, as an event does.</summary>
    public static void SetHp(int amount) => Await(CreatureCmd.SetCurrentHp(Player.Creature, amount));

    /// <summary>Enters an event room with the named event; an event whose IsAllowed refuses this run is not started.</summary>
    public static EventModel StartEvent(string name)
    {
        var model = Model<EventModel>(name).ToMutable();
        if (!model.IsAllowed(Run)) throw new InvalidOperationException($"Event {name} is not allowed in this run.");
        Await(RunManager.Instance.EnterRoom(new EventRoom(model)));
        return model;
    }

    public static void ChooseOption(int index) =>
        Await((Run.CurrentRoom as EventRoom ?? throw new InvalidOperationException("No event.")).Event.Choose(index));

    /// <summary>Enters a rest site and, when an option id is given, takes that option; returns the option ids offered.</summary>
    public static List<string> Rest(string? optionId = null)
    {
        Await(RunManager.Instance.EnterRoom(new RestSiteRoom()));
        var options = RunManager.Instance.RestSiteOptions(Player);
        if (optionId != null)
        {
            var option = options.FirstOrDefault(o => o.OptionId.Equals(optionId, StringComparison.OrdinalIgnoreCase) && o.IsEnabled)
                         ?? throw new ArgumentException($"No enabled rest option {optionId}.");
            Await(option.OnSelect());
        }
        return options.Select(o => o.OptionId + (o.IsEnabled ? "" : " (disabled)")).ToList();
    }

    /// <summary>Takes the pending reward at the index.</summary>
    public static bool TakeReward(int index = 0) =>
        index >= 0 && index < Run.PendingRewards.Count
            ? RunManager.Instance.TakeReward(index).GetAwaiter().GetResult()
            : throw new ArgumentException($"No reward {index}; {Run.PendingRewards.Count} pending.");

    /// <summary>
    /// Saves the run's pending rewards and loads them back, as quitting and continuing the run does; the saved texts.
    /// A reward is saved by the first handler that gives a text for it; the host's own kinds stay as they are.
    /// </summary>
    public static List<string> ReloadRewards()
    {
        var rewards = Run.PendingRewards;
        var texts = new List<string>();
        for (var i = 0; i < rewards.Count; i++)
        {
            foreach (var (save, load) in RewardSaveHandlers)
            {
                if (save(rewards[i]) is not { } text) continue;
                texts.Add(text);
                rewards[i] = load(text, rewards[i].Player) ?? throw new InvalidOperationException($"The saved reward {text} could not be loaded.");
                break;
            }
        }
        return texts;
    }

    /// <summary>How frameworks save the reward kinds they add (null: not theirs) and load them back.</summary>
    public static List<(Func<Reward, string?> Save, Func<string, Player, Reward?> Load)> RewardSaveHandlers { get; } = [];

    /// <summary>Mod settings that frameworks expose (by "MOD.id"): read and write.</summary>
    public static Dictionary<string, (Func<bool> Read, Action<bool> Write)> Settings { get; } = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Enters a merchant: its card stock (as the listeners modify it).</summary>
    public static List<CardCreationResult> Shop()
    {
        Await(RunManager.Instance.EnterRoom(new MerchantRoom()));
        var stock = MegaCrit.Sts2.Core.Factories.CardFactory
            .CreateForReward(Player, 5, new CardCreationOptions([Player.Character.CardPool], CardCreationSource.Merchant, CardRarityOddsType.Uniform))
            .ToList();
        foreach (var listener in MegaCrit.Sts2.Core.Hooks.Hook.ListenersFor(Player)) listener.ModifyMerchantCardCreationResults(Player, stock);
        return stock;
    }

    /// <summary>Upgrades the first deck card of the named type.</summary>
    public static CardModel Upgrade(string name)
    {
        var card = Named(Player.Deck.Cards, name) ?? throw new ArgumentException($"No {name} in the deck.");
        CardCmd.Upgrade(card);
        return card;
    }

    /// <summary>Replaces the player's relic of the named type by its upgrade (GetUpgradeReplacement); null when no held relic has that name.</summary>
    public static RelicModel? UpgradeRelic(string name)
    {
        var relic = Named(Player.Relics, name);
        if (relic == null) return null;
        var upgrade = relic.GetUpgradeReplacement() ?? throw new ArgumentException($"{name} has no upgrade.");
        Await(RelicCmd.Replace(relic, upgrade));
        return Player.Relics.First(r => r.GetType() == upgrade.GetType());
    }

    /// <summary>Right-clicks the player's relic of the named type; true when a handler acted on the click.</summary>
    public static bool RightClickRelic(string name)
    {
        var relic = Named(Player.Relics, name)
                    ?? throw new ArgumentException($"No relic {name} held.");
        return RelicRightClickHandlers.Any(handler => handler(relic).GetAwaiter().GetResult());
    }

    /// <summary>What frameworks do on a relic right-click: true when the click was handled.</summary>
    public static List<Func<RelicModel, Task<bool>>> RelicRightClickHandlers { get; } = [];

    /// <summary>The state, as the example prints it.</summary>
    public static string Describe()
    {
        var run = RunManager.Instance.State;
        if (run == null) return "no run";
        var text = new StringBuilder();
        foreach (var player in run.Players)
        {
            var c = player.Creature;
            text.AppendLine($"player {player.Character.GetType().Name}: HP {c.CurrentHp}/{c.MaxHp} block {c.Block} gold {player.Gold}" +
                            (player.PlayerCombatState is { } s ? $" energy {s.Energy}/{s.MaxEnergy}" : ""));
            foreach (var line in ExtraStateLines) text.Append(line(player));
            if (c.Powers.Count > 0) text.AppendLine("  powers: " + string.Join(", ", c.Powers));
            text.AppendLine("  relics: " + string.Join(", ", player.Relics));
            if (player.Potions.Count > 0) text.AppendLine("  potions: " + string.Join(", ", player.Potions));
            text.AppendLine($"  deck ({player.Deck.Cards.Count}): " + string.Join(", ", player.Deck.Cards));
            if (player.PlayerCombatState is { } combat)
                foreach (var pile in new[] { combat.Hand, combat.DrawPile, combat.DiscardPile, combat.ExhaustPile })
                    text.AppendLine($"  {pile.Type.ToString().ToLowerInvariant()} ({pile.Cards.Count}): {string.Join(", ", pile.Cards)}");
        }
        if (CombatManager.Instance.State is { } state && CombatManager.Instance.IsInProgress)
        {
            var i = 1;
            foreach (var enemy in state.Enemies)
            {
                var intents = enemy.Monster?.NextMove is { } move
                    ? $" intent {move.Id}({string.Join(", ", move.Intents.Select(it => IntentText(it, state.Players.Select(p => p.Creature), enemy)))})"
                    : "";
                text.AppendLine($"enemy #{i++} {enemy}{(enemy.Powers.Count > 0 ? " powers " + string.Join(", ", enemy.Powers) : "")}{intents}");
            }
        }
        else if (CombatManager.Instance.LastOutcome is { } won) text.AppendLine(won ? "fight won" : "fight lost");
        if (run.CurrentRoom is EventRoom { Event: var ev })
            text.AppendLine($"event {ev.GetType().Name}: {ev.Description?.GetFormattedText()}" +
                            (ev.IsFinished ? " (finished)" : $" options: {string.Join(" | ", ev.CurrentOptions.Select((o, n) => $"{n}: {o.TextKey}"))}"));
        if (run.PendingRewards.Count > 0)
            text.AppendLine("rewards: " + string.Join(" | ", run.PendingRewards.Select((r, n) => $"{n}: {r}")));
        return text.ToString();
    }

    /// <summary>An intent's label: the table's text, or without one its prefix and the label's numbers (damage x hits, a card count).</summary>
    public static string IntentText(AbstractIntent intent, IEnumerable<Creature> targets, Creature owner)
    {
        var label = intent.GetIntentLabel(targets, owner);
        return label.Exists() || label.Variables.Count == 0 ? label.GetFormattedText()
            : $"{intent.Prefix} {string.Join("x", label.Variables.Values)}";
    }

    /// <summary>Extra lines per player that frameworks add to the state (for example a secondary resource).</summary>
    public static List<Func<Player, string>> ExtraStateLines { get; } = [];
}
