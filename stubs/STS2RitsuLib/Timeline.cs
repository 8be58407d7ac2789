// Replacement for the STS2RitsuLib mod framework: stories, epochs and the unlock rules (what an epoch gates and what obtains it).
using System.Reflection;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Rooms;
using MegaCrit.Sts2.Core.Runs;
using MegaCrit.Sts2.Core.Timeline;
using MegaCrit.Sts2.Core.Unlocks;
using STS2RitsuLib.Interop.AutoRegistration;

namespace STS2RitsuLib.Timeline
{
    /// <summary>A mod's own story: a timeline column holding only its epochs.</summary>
    public abstract class ModStoryTemplate
    {
        protected abstract string StoryKey { get; }

        public string Key => StoryKey;
    }

    /// <summary>An epoch as registered: its story and order, its slot, and what it unlocks.</summary>
    public record RegisteredEpoch(EpochModel Epoch, Type? StoryType, int Order, EpochEra? Era, bool BeforeColumn, IReadOnlyList<Type> Cards, Type? CardPool);

    public static class TimelineRegistry
    {
        public static List<ModStoryTemplate> Stories { get; } = [];

        public static Dictionary<Type, RegisteredEpoch> Epochs { get; } = new();

        internal static void RegisterEpoch(Type type)
        {
            var epoch = (EpochModel)Activator.CreateInstance(type, true)!;
            var story = type.GetCustomAttribute<RegisterStoryEpochAttribute>();
            var slot = type.GetCustomAttribute<AutoTimelineSlotAttribute>();
            var before = type.GetCustomAttribute<AutoTimelineSlotBeforeColumnAttribute>();
            var pool = type.GetCustomAttribute<RequireAllCardsInPoolAttribute>()?.PoolType;
            Epochs[type] = new RegisteredEpoch(epoch, story?.StoryType, story?.Order ?? 0, slot?.Era ?? before?.Era, before != null,
                type.GetCustomAttribute<RegisterEpochCardsAttribute>()?.Cards ?? [], pool);
            if (pool != null) Unlocks.UnlockRuntime.RequirePool(pool, type);
        }

        /// <summary>The epoch instance of the type (registered or made now).</summary>
        public static EpochModel EpochOf(Type type) =>
            Epochs.TryGetValue(type, out var registered) ? registered.Epoch : (EpochModel)Activator.CreateInstance(type, true)!;
    }
}

namespace STS2RitsuLib.Timeline.Scaffolding
{
    public record EpochAssetProfile(string? StateIdlePath = null, string? StateLockedPath = null);

    /// <summary>The epoch that unlocks a character (and shows its follow-up epochs on the timeline).</summary>
    public abstract class CharacterUnlockEpochTemplate<TCharacter> : EpochModel where TCharacter : CharacterModel
    {
        public virtual EpochAssetProfile AssetProfile => new();

        protected virtual IEnumerable<Type> ExpansionEpochTypes => [];

        public IEnumerable<Type> ExpansionEpochs => ExpansionEpochTypes;

        public Type CharacterType => typeof(TCharacter);
    }

    /// <summary>An epoch that unlocks the cards its RegisterEpochCards attribute declares.</summary>
    public abstract class PackDeclaredCardUnlockEpochTemplate : EpochModel
    {
        public virtual EpochAssetProfile AssetProfile => new();
    }
}

namespace STS2RitsuLib.Unlocks
{
    using STS2RitsuLib.Timeline;

    /// <summary>Unlocks: models locked until an epoch is obtained, and the run outcomes that obtain epochs.</summary>
    public static class UnlockRuntime
    {
        private static readonly Dictionary<Type, Type> RequiredByModel = new();
        private static readonly Dictionary<Type, Type> RequiredByPool = new();
        private static readonly List<(Type character, Type epoch, Func<RunState, Type, bool> condition, Func<string> rule)> Triggers = [];
        private static bool _installed;

        /// <summary>Characters whose ascension selection shows once the epoch is obtained.</summary>
        public static Dictionary<Type, Type> AscensionRevealEpochs { get; } = new();

        internal static void RequireEpoch(Type modelType, Type epochType) => RequiredByModel[modelType] = epochType;

        internal static void RequirePool(Type poolType, Type epochType) => RequiredByPool[poolType] = epochType;

        public static bool IsObtained(UnlockState state, Type epochType) => state.ObtainedEpochs.Contains(TimelineRegistry.EpochOf(epochType).Id);

        public static void Obtain(Type epochType) => UnlockState.Current.ObtainedEpochs.Add(TimelineRegistry.EpochOf(epochType).Id);

        /// <summary>The condition is read at a run's end; the rule tells it in words.</summary>
        internal static void AddTrigger(Type character, Type epoch, Func<RunState, Type, bool> condition, Func<string> rule) =>
            Triggers.Add((character, epoch, condition, rule));

        private static int FightsWon(Type character, RoomType room) => UnlockState.Current.FightsWon.GetValueOrDefault((character, room));

        internal static void RegisterCharacterUnlocks(Type character)
        {
            var name = character.Name;
            foreach (var a in character.GetCustomAttributes<UnlockEpochAfterRunAsAttribute>())
                AddTrigger(character, a.EpochType, (_, _) => true, () => $"finish a run as {name}");
            foreach (var a in character.GetCustomAttributes<UnlockEpochAfterWinAsAttribute>())
                AddTrigger(character, a.EpochType, (run, _) => run.IsVictory, () => $"win a run as {name}");
            foreach (var a in character.GetCustomAttributes<UnlockEpochAfterEliteVictoriesAttribute>())
                AddTrigger(character, a.EpochType, (_, c) => FightsWon(c, RoomType.Elite) >= a.Count,
                    () => $"{a.Count} elite fights won as {name} ({FightsWon(character, RoomType.Elite)} so far)");
            foreach (var a in character.GetCustomAttributes<UnlockEpochAfterBossVictoriesAttribute>())
                AddTrigger(character, a.EpochType, (_, c) => FightsWon(c, RoomType.Boss) >= a.Count,
                    () => $"{a.Count} boss fights won as {name} ({FightsWon(character, RoomType.Boss)} so far)");
            foreach (var a in character.GetCustomAttributes<UnlockEpochAfterAscensionOneWinAttribute>())
                AddTrigger(character, a.EpochType, (run, _) => run.IsVictory && run.AscensionLevel >= 1, () => $"win a run at ascension 1+ as {name}");
            if (character.GetCustomAttribute<RevealAscensionAfterEpochAttribute>() is { } reveal) AscensionRevealEpochs[character] = reveal.EpochType;
        }

        /// <summary>Whether the model is unlocked: its own required epoch and, for a card, its pool's.</summary>
        private static bool IsUnlocked(UnlockState state, AbstractModel model)
        {
            if (RequiredByModel.TryGetValue(model.GetType(), out var epoch) && !IsObtained(state, epoch)) return false;
            return model is not CardModel { Pool: { } pool } || !RequiredByPool.TryGetValue(pool.GetType(), out var poolEpoch) || IsObtained(state, poolEpoch);
        }

        /// <summary>At a run's end (its fights won already in the profile's stats): every trigger a player's character meets obtains its epoch.</summary>
        private static void OnRunEnded(RunState run)
        {
            foreach (var player in run.Players)
            {
                var character = player.Character.GetType();
                foreach (var trigger in Triggers.Where(t => t.character == character && t.condition(run, character)))
                    Obtain(trigger.epoch);
            }
        }

        /// <summary>The unlock report's lines: each story's epochs in order, obtained or with what obtains them, and the ascension shown.</summary>
        private static string Report(UnlockState state)
        {
            var text = new System.Text.StringBuilder();
            foreach (var story in TimelineRegistry.Stories)
            {
                text.AppendLine($"story {story.Key}:");
                foreach (var (type, epoch) in TimelineRegistry.Epochs.Where(e => e.Value.StoryType == story.GetType()).OrderBy(e => e.Value.Order))
                {
                    var rules = Triggers.Where(t => t.epoch == type).Select(t => t.rule()).ToList();
                    text.AppendLine($"  {epoch.Order} {epoch.Epoch.Id}: " + (IsObtained(state, type) ? "obtained"
                        : "locked, " + (rules.Count > 0 ? string.Join(" or ", rules) : "nothing obtains it")));
                }
            }
            foreach (var (character, epoch) in AscensionRevealEpochs.Where(a => IsObtained(state, a.Value)))
                text.AppendLine($"ascension shown for {character.Name}");
            return text.ToString();
        }

        internal static void Install()
        {
            if (_installed) return;
            _installed = true;
            UnlockState.Rules.Add(IsUnlocked);
            RunManager.RunEnded += OnRunEnded;
            MegaCrit.Sts2.Host.Host.UnlockLines.Add(Report);
        }
    }

    public class ModUnlockRegistry
    {
        private static readonly Dictionary<string, ModUnlockRegistry> ByMod = new();

        private ModUnlockRegistry(string modId) => ModId = modId;

        public string ModId { get; }

        public static ModUnlockRegistry For(string modId)
        {
            if (!ByMod.TryGetValue(modId, out var registry)) ByMod[modId] = registry = new ModUnlockRegistry(modId);
            return registry;
        }

        /// <summary>Finishing a run as TCharacter obtains TEpoch.</summary>
        public void UnlockEpochAfterRunAs<TCharacter, TEpoch>() where TCharacter : CharacterModel where TEpoch : EpochModel =>
            UnlockRuntime.AddTrigger(typeof(TCharacter), typeof(TEpoch), (_, _) => true, () => $"finish a run as {typeof(TCharacter).Name}");
    }
}
