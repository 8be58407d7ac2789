// Replacement for the STS2RitsuLib mod framework: the character template, its asset profile records, scene node factories and the animation state machine.
using Godot;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Combat;
using STS2RitsuLib.Scaffolding.Visuals.StateMachine;

namespace STS2RitsuLib.Scaffolding.Characters
{
    /// <summary>A starting deck line: count copies of the card type.</summary>
    public record StartingDeckEntry(Type CardType, int Count);

    public record CharacterSceneAssetSet(
        string? VisualsPath = null,
        string? MerchantVisualsPath = null,
        string? RestSiteVisualsPath = null,
        string? CharacterSelectBgPath = null);

    public record CharacterUiAssetSet(
        string? TransitionBackTexturePath = null,
        string? UiParamsPath = null,
        string? MapMarkerSceneUid = null,
        string? MapTrailSceneUid = null,
        string? IconTexturePath = null,
        string? IconOutlineTexturePath = null,
        string? TransitionMaterialPath = null,
        string? EnergyCounterMaterialPath = null);

    public record CharacterTrailStyle(
        Color? OuterColor = null,
        float? OuterWidth = null,
        Color? InnerColor = null,
        float? InnerWidth = null,
        Color? BeamOuterColor = null,
        Color? BeamInnerColor = null,
        Color? BeamMaterialColor = null,
        Vector2? BeamOuterScale = null,
        Color? BeamParticleStartColor = null,
        Vector2? BeamParticleScale = null);

    public record CharacterVfxAssetSet(string? AttackVfxPath = null, CharacterTrailStyle? Trail = null);

    public record CharacterAudioAssetSet(
        string? CharacterSelectSfx = null,
        string? AttackSfx = null,
        string? HurtSfx = null,
        string? DeathSfx = null,
        string? VictorySfx = null);

    public record CharacterMultiplayerAssetSet(
        string? RpsPointImagePath = null,
        string? RpsRockImagePath = null,
        string? RpsPaperImagePath = null,
        string? RpsScissorsImagePath = null);

    public record CharacterAssetProfile(
        CharacterSceneAssetSet? Scenes = null,
        CharacterUiAssetSet? Ui = null,
        CharacterVfxAssetSet? Vfx = null,
        string? EnergyCounterScenePath = null,
        CharacterAudioAssetSet? Audio = null,
        CharacterMultiplayerAssetSet? Multiplayer = null,
        string? CharacterSelectIconPath = null,
        string? CharacterSelectLockedIconPath = null,
        string? MapMarkerPath = null,
        string? ArmPointingPath = null,
        string? TradeHandPath = null);

    public static class CharacterAssetProfiles
    {
        /// <summary>The built-in Ironclad's assets.</summary>
        public static CharacterAssetProfile Ironclad() => new(
            new CharacterSceneAssetSet("res://scenes/creature_visuals/ironclad.tscn", "res://scenes/merchant/characters/ironclad_merchant.tscn",
                "res://scenes/rest_site/characters/ironclad_rest_site.tscn", "res://scenes/screens/char_select/char_select_bg_ironclad.tscn"),
            new CharacterUiAssetSet(UiParamsPath: "res://scenes/ui/ironclad_ui_params.tres", IconTexturePath: "res://images/ui/top_panel/character_icon_ironclad.png"),
            new CharacterVfxAssetSet(),
            null,
            new CharacterAudioAssetSet("event:/sfx/characters/ironclad/ironclad_select"),
            new CharacterMultiplayerAssetSet());

        /// <summary>Each value of the overlay where it has one, otherwise the base's (the sets merged the same way).</summary>
        public static CharacterAssetProfile Merge(CharacterAssetProfile baseProfile, CharacterAssetProfile overlay) => new(
            MergeRecord(baseProfile.Scenes, overlay.Scenes),
            MergeRecord(baseProfile.Ui, overlay.Ui),
            MergeRecord(baseProfile.Vfx, overlay.Vfx),
            overlay.EnergyCounterScenePath ?? baseProfile.EnergyCounterScenePath,
            MergeRecord(baseProfile.Audio, overlay.Audio),
            MergeRecord(baseProfile.Multiplayer, overlay.Multiplayer),
            overlay.CharacterSelectIconPath ?? baseProfile.CharacterSelectIconPath,
            overlay.CharacterSelectLockedIconPath ?? baseProfile.CharacterSelectLockedIconPath,
            overlay.MapMarkerPath ?? baseProfile.MapMarkerPath,
            overlay.ArmPointingPath ?? baseProfile.ArmPointingPath,
            overlay.TradeHandPath ?? baseProfile.TradeHandPath);

        private static T? MergeRecord<T>(T? baseSet, T? overlay) where T : class
        {
            if (baseSet == null || overlay == null) return overlay ?? baseSet;
            var values = typeof(T).GetConstructors()[0].GetParameters()
                .Select(p => typeof(T).GetProperty(p.Name!)!)
                .Select(p => p.GetValue(overlay) ?? p.GetValue(baseSet))
                .ToArray();
            return (T)Activator.CreateInstance(typeof(T), values)!;
        }
    }

    /// <summary>A character whose pools are the three given, and whose deck and relics come from types.</summary>
    public abstract class ModCharacterTemplate<TCardPool, TRelicPool, TPotionPool> : CharacterModel, ICombatVisualsSetup
        where TCardPool : CardPoolModel where TRelicPool : RelicPoolModel where TPotionPool : PotionPoolModel
    {
        public override CardPoolModel CardPool => (CardPoolModel)ModelDb.GetOrCreate(typeof(TCardPool));
        public override RelicPoolModel RelicPool => (RelicPoolModel)ModelDb.GetOrCreate(typeof(TRelicPool));
        public override PotionPoolModel PotionPool => (PotionPoolModel)ModelDb.GetOrCreate(typeof(TPotionPool));

        public virtual CharacterAssetProfile AssetProfile => CharacterAssetProfiles.Ironclad();

        [Obsolete]
        protected virtual IEnumerable<StartingDeckEntry> StartingDeckEntries => [];

        [Obsolete]
        protected virtual IEnumerable<Type> StartingRelicTypes => [];

        public override IEnumerable<CardModel> StartingDeck =>
            StartingDeckEntries.SelectMany(e => Enumerable.Repeat((CardModel)ModelDb.Get(e.CardType), e.Count));

        public override IEnumerable<RelicModel> StartingRelics => StartingRelicTypes.Select(t => (RelicModel)ModelDb.Get(t));

        /// <summary>The combat body, or null to keep the host's own.</summary>
        protected virtual NCreatureVisuals? TryCreateCreatureVisuals() => null;

        /// <summary>The state machine driving the visuals' animations, or null for the host's own.</summary>
        protected virtual ModAnimStateMachine? SetupCustomCombatAnimationStateMachine(Node visualsRoot, CharacterModel character) => null;

        /// <summary>
        /// The creature's node is ready: its body becomes the character's own (when it makes one) in place of the host's,
        /// and the animation state machine set up on that body is bound to the creature's triggers.
        /// </summary>
        void ICombatVisualsSetup.SetUp(NCreature node, Creature creature)
        {
            var hostBody = node.GetChildren().OfType<NCreatureVisuals>().FirstOrDefault();
            var visuals = TryCreateCreatureVisuals();
            if (visuals != null)
            {
                hostBody?.QueueFree();
                node.AddChild(visuals);
            }
            visuals ??= hostBody;
            if (visuals != null) SetupCustomCombatAnimationStateMachine(visuals, this)?.Bind(creature);
        }
    }

    internal interface ICombatVisualsSetup
    {
        void SetUp(NCreature node, Creature creature);
    }

    internal static class CombatVisualsRuntime
    {
        /// <summary>A creature node of a player whose character is made with the template gets the character's visuals.</summary>
        internal static void OnCreatureReady(NCreature node)
        {
            if (node.Entity is { Player.Character: ICombatVisualsSetup character } creature) character.SetUp(node, creature);
        }
    }
}

namespace STS2RitsuLib.Scaffolding.Godot
{
    using global::Godot;

    public static class RitsuGodotNodeFactories
    {
        /// <summary>The scene at the path instantiated as T, or null when it cannot be loaded.</summary>
        public static T? CreateFromScenePath<T>(string? path) where T : Node =>
            path == null ? null : ResourceLoader.Load<PackedScene>(path)?.Instantiate<T>();
    }
}

namespace STS2RitsuLib.Scaffolding.Visuals.StateMachine
{
    using global::Godot;

    /// <summary>Plays named animations on some node.</summary>
    public interface IAnimationBackend
    {
        event Action<string>? Started;
        event Action<string>? Completed;
        event Action<string>? Interrupted;
        Node OwnerNode { get; }
        bool HasAnimation(string animName);
        void Play(string animName, bool loop);
        void Queue(string animName, bool loop);
    }

    /// <summary>
    /// States with a loop flag and a next state, and triggers that jump to a state from any state. Entering a state
    /// plays it; a finished non-looping state moves to its next one.
    /// </summary>
    public class ModAnimStateMachine
    {
        private static readonly Dictionary<Creature, ModAnimStateMachine> Bound = new();

        private readonly Dictionary<string, (bool loop, string? next)> _states;
        private readonly Dictionary<string, string> _anyStates;

        internal ModAnimStateMachine(Dictionary<string, (bool, string?)> states, Dictionary<string, string> anyStates, string? initial, IAnimationBackend backend)
        {
            _states = states;
            _anyStates = anyStates;
            Backend = backend;
            backend.Completed += OnCompleted;
            if (initial != null) Enter(initial);
        }

        public IAnimationBackend Backend { get; }

        public string? CurrentState { get; private set; }

        /// <summary>Fires a trigger: a mapped trigger enters its state; others are ignored.</summary>
        public bool Fire(string trigger)
        {
            if (!_anyStates.TryGetValue(trigger, out var state)) return false;
            Enter(state);
            return true;
        }

        private void Enter(string state)
        {
            CurrentState = state;
            Backend.Play(state, _states.TryGetValue(state, out var s) && s.loop);
        }

        private void OnCompleted(string anim)
        {
            if (CurrentState != null && _states.TryGetValue(CurrentState, out var s) && !s.loop && s.next != null) Enter(s.next);
        }

        /// <summary>Makes the creature's animation triggers drive this machine.</summary>
        public void Bind(Creature creature) => Bound[creature] = this;

        internal static void OnAnimationTriggered(Creature creature, string trigger)
        {
            if (Bound.TryGetValue(creature, out var machine)) machine.Fire(trigger);
        }
    }

    public class ModAnimStateMachineBuilder
    {
        private readonly Dictionary<string, (bool, string?)> _states = new();
        private readonly Dictionary<string, string> _anyStates = new();
        private string? _initial;

        public static ModAnimStateMachineBuilder Create() => new();

        public StateBuilder AddState(string stateId, bool loop)
        {
            _states[stateId] = (loop, null);
            return new StateBuilder(this, stateId);
        }

        /// <summary>A trigger that enters the state from any state (when the condition, if any, holds).</summary>
        public ModAnimStateMachineBuilder AddAnyState(string trigger, string stateId, Func<bool>? condition = null)
        {
            _anyStates[trigger] = stateId;
            return this;
        }

        public ModAnimStateMachine Build(IAnimationBackend backend) => new(_states, _anyStates, _initial, backend);

        public class StateBuilder(ModAnimStateMachineBuilder owner, string stateId)
        {
            public StateBuilder AsInitial()
            {
                owner._initial = stateId;
                return this;
            }

            public StateBuilder WithNext(string nextStateId)
            {
                owner._states[stateId] = (owner._states[stateId].Item1, nextStateId);
                return this;
            }

            public ModAnimStateMachineBuilder Done() => owner;
        }
    }
}

namespace STS2RitsuLib.Scaffolding.Visuals.StateMachine.Backends
{
    using global::Godot;

    /// <summary>Plays animations on an AnimatedSprite2D; a queued one starts when the current one finishes.</summary>
    public class AnimatedSprite2DBackend : IAnimationBackend
    {
        private readonly AnimatedSprite2D _sprite;
        private (string name, bool loop)? _queued;
        private string? _current;

        public AnimatedSprite2DBackend(AnimatedSprite2D sprite)
        {
            _sprite = sprite;
            sprite.AnimationFinished += OnFinished;
        }

        public event Action<string>? Started;
        public event Action<string>? Completed;
        public event Action<string>? Interrupted;

        public Node OwnerNode => _sprite;

        public bool HasAnimation(string animName) => _sprite.SpriteFrames?.HasAnimation(animName) == true;

        public void Play(string animName, bool loop)
        {
            if (_current != null) Interrupted?.Invoke(_current);
            _current = animName;
            _queued = null;
            _sprite.Play(animName);
            Started?.Invoke(animName);
        }

        public void Queue(string animName, bool loop)
        {
            if (_current == null) Play(animName, loop);
            else _queued = (animName, loop);
        }

        private void OnFinished()
        {
            var finished = _current;
            _current = null;
            if (finished != null) Completed?.Invoke(finished);
            if (_queued is { } next) Play(next.name, next.loop);
        }
    }
}
