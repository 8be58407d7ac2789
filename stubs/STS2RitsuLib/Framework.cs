// Replacement for the STS2RitsuLib mod framework: the entry points (logger, script registration, capabilities, resources, settings) and the assembly scan that registers a mod's content.
using System.Reflection;
using MegaCrit.Sts2.Core.Logging;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Modding;
using STS2RitsuLib.Combat.SecondaryResources;
using STS2RitsuLib.Models.Capabilities;
using STS2RitsuLib.Settings;

namespace STS2RitsuLib
{
    public static class RitsuLibFramework
    {
        public static Logger CreateLogger(string modId) => new(modId);

        /// <summary>The Godot script classes (node subclasses) of each mod assembly registered so far.</summary>
        public static Dictionary<Assembly, List<Type>> GodotScriptTypes { get; } = new();

        /// <summary>Records the assembly's node classes as Godot scripts, so scenes and <c>new</c> can create them.</summary>
        public static void EnsureGodotScriptsRegistered(Assembly assembly, Logger logger)
        {
            if (GodotScriptTypes.ContainsKey(assembly)) return;
            var scripts = assembly.GetTypes().Where(t => !t.IsAbstract && typeof(Godot.Node).IsAssignableFrom(t)).ToList();
            GodotScriptTypes[assembly] = scripts;
            logger.Info($"Registered {scripts.Count} Godot script classes of {assembly.GetName().Name}");
        }

        /// <summary>Capability types by the key they are saved and restored under.</summary>
        public static Dictionary<string, Type> ModelCapabilities { get; } = new();

        public static void RegisterModelCapability<T>(string key) where T : CardCapability, new() => ModelCapabilities[key] = typeof(T);

        private static readonly Dictionary<string, SecondaryResourceRegistry> Registries = new();

        public static SecondaryResourceRegistry GetSecondaryResourceRegistry(string modId)
        {
            if (!Registries.TryGetValue(modId, out var registry)) Registries[modId] = registry = new SecondaryResourceRegistry(modId);
            return registry;
        }

        /// <summary>The settings pages registered, by mod id.</summary>
        public static Dictionary<string, ModSettingsPageBuilder> SettingsPages { get; } = new();

        /// <summary>Registers the page; the host's settings list gets its toggles (as "{modId}.{toggle id}").</summary>
        public static void RegisterModSettings(string modId, Func<ModSettingsPageBuilder, ModSettingsPageBuilder> build)
        {
            var page = SettingsPages[modId] = build(new ModSettingsPageBuilder(modId));
            foreach (var toggle in page.Sections.SelectMany(s => s.Entries).Where(e => e is { Read: not null, Write: not null }))
                MegaCrit.Sts2.Host.Host.Settings[$"{modId}.{toggle.Id}"] = (toggle.Read!, toggle.Write!);
        }
    }

    /// <summary>The framework's own set-up, run by the host when it loads the framework.</summary>
    [ModInitializer(nameof(Initialize))]
    public static class RitsuLibModule
    {
        public static void Initialize()
        {
            SecondaryResourceRuntime.Install();
            Unlocks.UnlockRuntime.Install();
            Interop.ServiceRuntime.Install();
            Combat.Rewards.ModRewardRegistry.Install();
        }
    }
}

namespace STS2RitsuLib.Interop
{
    using MegaCrit.Sts2.Core.Combat;
    using MegaCrit.Sts2.Core.Commands;
    using STS2RitsuLib.Content;
    using STS2RitsuLib.Interop.AutoRegistration;
    using STS2RitsuLib.Scaffolding.Characters;
    using STS2RitsuLib.Timeline;
    using STS2RitsuLib.TopBar;
    using STS2RitsuLib.Unlocks;

    /// <summary>Finds a mod's registration attributes and registers its content into the model database and the pools.</summary>
    public static class ModTypeDiscoveryHub
    {
        public static void RegisterModAssembly(string modId, Assembly assembly)
        {
            var types = assembly.GetTypes().Where(t => t.IsClass).OrderBy(t => t.FullName, StringComparer.Ordinal).ToList();
            foreach (var type in types)
            {
                foreach (var keyword in type.GetCustomAttributes<RegisterOwnedCardKeywordAttribute>())
                    ModContentRegistry.RegisterKeyword(modId, keyword.LocalId, keyword.IconPath);
            }
            foreach (var type in types.Where(t => !t.IsAbstract))
            {
                if (type.GetCustomAttribute<RegisterCardAttribute>() is { } card)
                    ModelDb.AddToPool(Register<CardModel>(modId, type), Pool<CardPoolModel>(modId, card.PoolType));
                if (type.GetCustomAttribute<RegisterRelicAttribute>() is { } relic)
                    Pool<RelicPoolModel>(modId, relic.PoolType).AddRelic(Register<RelicModel>(modId, type));
                if (type.GetCustomAttribute<RegisterPotionAttribute>() is { } potion)
                    Pool<PotionPoolModel>(modId, potion.PoolType).AddPotion(Register<PotionModel>(modId, type));
                if (type.IsDefined(typeof(RegisterPowerAttribute))) Register<PowerModel>(modId, type);
                if (type.IsDefined(typeof(RegisterMonsterAttribute))) Register<MonsterModel>(modId, type);
                if (type.IsDefined(typeof(RegisterSharedEventAttribute)))
                    ModContentRegistry.SharedEvents.Add(Register<EventModel>(modId, type));
                if (type.GetCustomAttribute<RegisterActEncounterAttribute>() is { } encounter)
                    ((ActModel)ModelDb.GetOrCreate(encounter.ActType)).Encounters.Add(Register<EncounterModel>(modId, type));
                if (type.IsDefined(typeof(RegisterCharacterAttribute)))
                {
                    var character = Register<CharacterModel>(modId, type);
                    for (var t = type; t != null; t = t.BaseType)
                    {
                        if (!t.IsGenericType || t.GetGenericTypeDefinition() != typeof(ModCharacterTemplate<,,>)) continue;
                        foreach (var poolType in t.GetGenericArguments()) Pool<AbstractModel>(modId, poolType);
                    }
                    UnlockRuntime.RegisterCharacterUnlocks(type);
                }
                if (type.IsDefined(typeof(RegisterStoryAttribute)))
                    TimelineRegistry.Stories.Add((ModStoryTemplate)Activator.CreateInstance(type, true)!);
                if (type.IsDefined(typeof(RegisterEpochAttribute))) TimelineRegistry.RegisterEpoch(type);
                if (type.GetCustomAttribute<RegisterOwnedTopBarButtonAttribute>() is { } button)
                    ModTopBarButtonRegistry.Buttons.Add(new ModTopBarButton(modId, button.Id, button.IconPath, button.ButtonOrder,
                        (IModTopBarButtonHandler)Activator.CreateInstance(type, true)!));
                if (type.GetCustomAttribute<RegisterArchaicToothTranscendenceAttribute>() is { } tooth)
                    ModContentRegistry.Transcendences[type] = tooth.TranscendedCard;
                if (type.GetCustomAttribute<RegisterTouchOfOrobasRefinementAttribute>() is { } refinement)
                    ModContentRegistry.Refinements[type] = refinement.RefinedRelic;
                if (type.GetCustomAttribute<RequireEpochAttribute>() is { } require)
                    UnlockRuntime.RequireEpoch(type, require.EpochType);
            }
        }

        /// <summary>The canonical model of the type, registered under {MODID}_{CATEGORY}_{UPPER_SNAKE} (or the one already registered).</summary>
        private static T Register<T>(string modId, Type type) where T : AbstractModel
        {
            if (ModelDb.IsRegistered(type)) return (T)ModelDb.Get(type);
            var model = (T)Activator.CreateInstance(type, true)!;
            return ModelDb.Register(model, $"{modId.ToUpperInvariant()}_{model.Id.Category}_{ModelId.Slugify(type.Name)}");
        }

        private static T Pool<T>(string modId, Type poolType) where T : AbstractModel => Register<T>(modId, poolType);
    }

    /// <summary>
    /// Connects the framework's hook interfaces to the host's extension points (attack hits, hand size, target types, animations,
    /// overlays, hand outlines in the state, relic right-clicks, top-bar clicks, node attachments, card UIs, creature visuals,
    /// the registered transcendences and refinements).
    /// </summary>
    internal static class ServiceRuntime
    {
        private static bool _installed;

        internal static void Install()
        {
            if (_installed) return;
            _installed = true;
            Combat.AttackHits.AttackHitRuntime.Install();
            MegaCrit.Sts2.Core.Entities.Players.PlayerCombatState.MaxHandSizeModifiers.Add(Combat.HandSize.MaxHandSizeRuntime.Modify);
            PotionCmd.CustomTargetRules.Add(Combat.CardTargeting.CustomTargetType.Fits);
            CreatureCmd.AnimationTriggered += Scaffolding.Visuals.StateMachine.ModAnimStateMachine.OnAnimationTriggered;
            MegaCrit.Sts2.Core.Nodes.Cards.NCard.OverlayReloaded += Models.Capabilities.CardCapabilityRuntime.OnOverlayReloaded;
            MegaCrit.Sts2.Host.Host.ExtraStateLines.Add(Scaffolding.Cards.HandOutline.ModCardHandOutlineRegistry.StateLine);
            MegaCrit.Sts2.Host.Host.RelicRightClickHandlers.Add(Interactions.RightClick.ModRightClick.Click);
            MegaCrit.Sts2.Host.Host.TopBarClickHandlers.Add(TopBar.ModTopBarButtonRegistry.Click);
            MegaCrit.Sts2.Core.Nodes.Combat.NEnergyCounter.Readied += Scaffolding.Godot.NodeAttachments.ModNodeAttachmentRegistry.OnNodeReady;
            MegaCrit.Sts2.Core.Nodes.Cards.NCard.VisualsUpdated += Combat.SecondaryResources.SecondaryResourceRuntime.RefreshCardUis;
            MegaCrit.Sts2.Core.Nodes.Combat.NCreature.Readied += Scaffolding.Characters.CombatVisualsRuntime.OnCreatureReady;
            MegaCrit.Sts2.Core.Models.Relics.ArchaicTooth.Transcendences.Add(card =>
                Content.ModContentRegistry.Transcendences.TryGetValue(card.GetType(), out var into) ? (CardModel)ModelDb.Get(into) : null);
            MegaCrit.Sts2.Core.Models.Relics.TouchOfOrobas.Refinements.Add(relic =>
                Content.ModContentRegistry.Refinements.TryGetValue(relic.GetType(), out var into) ? (RelicModel)ModelDb.Get(into) : null);
        }
    }
}

namespace STS2RitsuLib.Content
{
    using MegaCrit.Sts2.Core.Entities.Cards;

    /// <summary>What the mods registered: keywords, shared events, and the starter upgrade mappings.</summary>
    public static class ModContentRegistry
    {
        public static string GetQualifiedKeywordId(string modId, string localId) => $"{modId}_{localId}".ToUpperInvariant();

        /// <summary>Registered keywords: qualified id → icon path.</summary>
        public static Dictionary<string, string?> Keywords { get; } = new();

        internal static void RegisterKeyword(string modId, string localId, string? iconPath) =>
            Keywords[GetQualifiedKeywordId(modId, localId)] = iconPath;

        public static List<EventModel> SharedEvents { get; } = [];

        /// <summary>Starter card → the card it becomes when transcended.</summary>
        public static Dictionary<Type, Type> Transcendences { get; } = new();

        /// <summary>Starter relic → the relic it becomes when refined.</summary>
        public static Dictionary<Type, Type> Refinements { get; } = new();

        /// <summary>The keyword value of a qualified id: stable (a hash of the id), outside the host's own values.</summary>
        internal static CardKeyword KeywordOf(string qualifiedId)
        {
            var hash = 2166136261u;
            foreach (var c in qualifiedId) hash = (hash ^ c) * 16777619u;
            return (CardKeyword)(1_000_000 + (int)(hash % 1_000_000_000u));
        }
    }
}

namespace STS2RitsuLib.Keywords
{
    using MegaCrit.Sts2.Core.Entities.Cards;
    using STS2RitsuLib.Content;

    public static class ModKeywordExtensions
    {
        /// <summary>The card keyword of a qualified keyword id; the same value on every call and in every session.</summary>
        public static CardKeyword GetModKeywordCardKeyword(this string qualifiedId) => ModContentRegistry.KeywordOf(qualifiedId);
    }
}
