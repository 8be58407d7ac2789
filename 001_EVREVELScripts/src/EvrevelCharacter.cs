/*
 * Defines a playable mod character whose combat sprite animations are renamed according to the
 * creature's current powers. Per-creature flags and the bound animation backend live in a static
 * dictionary keyed by Creature. Combat setup wraps the sprite in an EvrevelResolvingBackend and
 * binds it to the NCreature found above the visuals. The static trigger methods then play through
 * that binding, and every Play or Queue is passed through Resolve. Flags are recomputed in
 * RefreshIdle, or in Resolve when no backend is bound yet, so RefreshIdle has to run after powers
 * change for later animations to reflect them. A card capability supplies an overlay scene for
 * cards with the Cspy keyword.
 */
using System;
using System.Collections.Generic;
using Godot;
using EVREVEL.Scripts.Cards;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Relics;
using EVREVEL.Scripts.Timeline;
using MegaCrit.Sts2.Core.Entities.Characters;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Characters;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.Nodes.Combat;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Models.Capabilities;
using STS2RitsuLib.Scaffolding.Characters;
using STS2RitsuLib.Scaffolding.Godot;
using STS2RitsuLib.Scaffolding.Visuals.StateMachine;
using STS2RitsuLib.Scaffolding.Visuals.StateMachine.Backends;

namespace EVREVEL.Scripts;

[RegisterCharacter]
[RequireEpoch(typeof(EVREVELCharacterEpoch))]
[UnlockEpochAfterRunAs(typeof(EVREVELCardEpoch))]
[UnlockEpochAfterWinAs(typeof(EVREVELVictoryEpoch))]
[UnlockEpochAfterEliteVictories(typeof(EVREVELEliteEpoch), 15)]
[UnlockEpochAfterBossVictories(typeof(EVREVELBossEpoch), 15)]
[UnlockEpochAfterAscensionOneWin(typeof(EVREVELAscensionOneEpoch))]
[RevealAscensionAfterEpoch(typeof(EVREVELVictoryEpoch))]
public class EvrevelCharacter : ModCharacterTemplate<EvrevelCardPool, EvrevelRelicPool, EvrevelPotionPool>
{
    protected override Type? UnlocksAfterRunAsType => typeof(Ironclad);

    public override bool RequiresEpochAndTimeline => true;

    /// <summary>每个生物的动画状态覆盖。</summary>
    internal sealed class CreatureAnimState
    {
        /// <summary>
        /// Set when the Mlmllbnl power amount is above zero, and read by Resolve to pick the "_H"
        /// variants.
        /// </summary>
        public bool IsNude;
        /// <summary>
        /// Set when the Mlyq amount is 7 or more; 6 leaves it false.
        /// </summary>
        public bool IsWeak;
        /// <summary>
        /// True while RingingPower is present; Resolve only uses it for idle when the creature is
        /// not nude.
        /// </summary>
        public bool IsDizzy;
        /// <summary>
        /// Set either by combat setup or lazily by Resolve. Callers null it once its OwnerNode is
        /// no longer a valid Godot instance, so no call reaches a freed node.
        /// </summary>
        public EvrevelResolvingBackend? Backend; // 存储带状态解析的 backend
    }

    /// <summary>
    /// Keyed by Creature reference, so each combatant has its own flags and backend.
    /// </summary>
    private static readonly Dictionary<Creature, CreatureAnimState> _states
        = new Dictionary<Creature, CreatureAnimState>();

    internal static CreatureAnimState GetState(Creature c)
    {
        // Creates a default entry on first lookup, so callers never get null and a plain read also
        // adds an entry.
        if (!_states.TryGetValue(c, out var s)) _states[c] = s = new CreatureAnimState();
        return s;
    }


    // ========================================================================
    // 1. 基础显示设置
    // ========================================================================

    public override Color NameColor               => new Color("#ff6fbe");
    public override Color EnergyLabelOutlineColor => new Color("#ff6fbe");
    public override Color MapDrawingColor         => new Color("#ff6fbe");
    public override CharacterGender Gender        => CharacterGender.Feminine;
    public override int StartingHp                => 70;
    public override int StartingGold              => 0;

    // ========================================================================
    // 2. 资源配置 (Assets)
    // ========================================================================

    public override CharacterAssetProfile AssetProfile => CharacterAssetProfiles.Merge(
        CharacterAssetProfiles.Ironclad(),
        new CharacterAssetProfile(
            new CharacterSceneAssetSet(
                VisualsPath          : "res://EVREVEL/scenes/mfmljs.tscn",
                MerchantVisualsPath  : "res://EVREVEL/scenes/mfmlnltb.tscn",
                RestSiteVisualsPath  : "res://EVREVEL/scenes/mfmlsr.tscn",
                CharacterSelectBgPath: "res://EVREVEL/scenes/mfmlgh.tscn"
            ),
            new CharacterUiAssetSet(
                TransitionBackTexturePath: "res://EVREVEL/ui/mltx.svg",
                UiParamsPath             : null,
                MapMarkerSceneUid        : "res://EVREVEL/scenes/mfmlicon.tscn",
                MapTrailSceneUid         : "res://EVREVEL/scenes/mfmlbj.tscn",
                IconTexturePath          : "res://EVREVEL/ui/mfmlxz_icon.png",
                IconOutlineTexturePath   : "res://EVREVEL/ui/evrevel_icon.png",
                TransitionMaterialPath   : "res://EVREVEL/ui/evrevel_transition_mat.tres",
                EnergyCounterMaterialPath: null
            ),
            new CharacterVfxAssetSet(
                null,
                Trail: new CharacterTrailStyle(
                    OuterColor     : new Color(1f, 0.4f, 0.8f, 0.75f),
                    OuterWidth     : 96,
                    InnerColor     : new Color(1f, 0.6f, 0.9f, 0.5f),
                    InnerWidth     : 64,
                    BeamOuterColor : new Color(1f, 0.5f, 0.9f, 1f),
                    BeamInnerColor : new Color(1f, 0.7f, 0.95f, 1f),
                    BeamMaterialColor: new Color(1f, 0.4f, 0.8f, 0.75f),
                    BeamOuterScale : new Vector2(1.1f, 1.054f),
                    BeamParticleStartColor: new Color(1f, 0.6f, 0.9f, 0.5f),
                    BeamParticleScale: new Vector2(0.9f, 0.9f)
                )
            ),
            null,
            new CharacterAudioAssetSet(null, null, null, null, null),
            new CharacterMultiplayerAssetSet(
                RpsPointImagePath: "res://EVREVEL/ui/multiplayer/multiplayer_hand_EVREVEL_point.png",
                RpsRockImagePath:   "res://EVREVEL/ui/multiplayer/multiplayer_hand_EVREVEL_rock.png",
                RpsPaperImagePath:  "res://EVREVEL/ui/multiplayer/multiplayer_hand_EVREVEL_paper.png",
                RpsScissorsImagePath: "res://EVREVEL/ui/multiplayer/multiplayer_hand_EVREVEL_scissors.png"
            ),
            null,
            null,
            null,
            null,
            null
        )
    );

    // ========================================================================
    // 3. 战斗动画时间配置
    // ========================================================================

    public override float AttackAnimDelay => 0f;
    public override float CastAnimDelay   => 0f;

    // ========================================================================
    // 4. 实际场景创建
    // ========================================================================

    protected override NCreatureVisuals? TryCreateCreatureVisuals() =>
        RitsuGodotNodeFactories.CreateFromScenePath<NCreatureVisuals>(
            AssetProfile.Scenes.VisualsPath);

    // ========================================================================
    // 5. 动画状态机
    // ========================================================================

    protected override ModAnimStateMachine? SetupCustomCombatAnimationStateMachine(Node visualsRoot, CharacterModel character)
    {
        // Tries four node paths in order and keeps the first sprite found; "%AnimatedSprite2D" is
        // Godot's unique-name lookup, and the last path covers a node named Visuals that is itself
        // the sprite.
        var sprite = visualsRoot.GetNodeOrNull<AnimatedSprite2D>("%AnimatedSprite2D")
                  ?? visualsRoot.GetNodeOrNull<AnimatedSprite2D>("Visuals/AnimatedSprite2D")
                  ?? visualsRoot.GetNodeOrNull<AnimatedSprite2D>("AnimatedSprite2D")
                  ?? visualsRoot.GetNodeOrNull<AnimatedSprite2D>("Visuals");

        if (sprite is not { })
        {
            // With no sprite, no custom state machine is built and no backend is bound for this
            // creature.
            return null;
        }

        var spriteBackend = new AnimatedSprite2DBackend(sprite);
        // The wrapper sits between the state machine and the sprite, so every animation the
        // machine plays is renamed by Resolve first.
        var backend = new EvrevelResolvingBackend(spriteBackend);

        // 把 backend 绑定到对应的生物实例
        // 从 visuals 向上查找 NCreature，它的 .Entity 就是生物
        for (Node? cur = visualsRoot; cur != null; cur = cur.GetParent())
        {
            // The search starts at visualsRoot itself and stops at the first NCreature ancestor.
            // If none is found, Resolve binds the backend on the first play instead.
            if (cur is NCreature nc)
            {
                // Replaces any earlier backend for this creature, so the newest visuals win.
                GetState(nc.Entity).Backend = backend;
                break;
            }
        }

        // 注册动画状态
        var builder = ModAnimStateMachineBuilder.Create()
               .AddState("idle_loop", true).AsInitial().Done()
               .AddState("attack",   false).WithNext("idle_loop").Done()
               .AddState("cast",     false).WithNext("idle_loop").Done()
               .AddState("hurt",     false).WithNext("idle_loop").Done()
               .AddState("mfpz",     false).WithNext("idle_loop").Done()
               .AddState("yqact",    false).WithNext("idle_loop").Done()
               .AddState("gaochao",  false).WithNext("idle_loop").Done()
               .AddState("jsbuff",   false).WithNext("idle_loop").Done()
               .AddState("csdebuff", false).WithNext("idle_loop").Done()
               .AddState("yunxuan",  true).Done()
               .AddState("die",      false).Done()
               .AddState("relaxed",  true).Done();

        // Capitalised and lowercase trigger names both lead to the same states, and attack_H and
        // hurt_H fall back to plain attack and hurt. The backend then renames again, so "Hit" on a
        // nude creature enters the hurt state but plays hurt_H. No trigger targets yunxuan; that
        // sprite animation is reached only when Resolve rewrites idle_loop.
        return builder.AddAnyState("Idle",   "idle_loop", null)
               .AddAnyState("Attack", "attack", null)
               .AddAnyState("Cast",   "cast", null)
               .AddAnyState("Hit",    "hurt", null)
               .AddAnyState("Dead",   "die",  null)
               .AddAnyState("Relaxed","relaxed", null)
               .AddAnyState("idle_loop", "idle_loop", null)
               .AddAnyState("attack", "attack", null)
               .AddAnyState("attack_H", "attack", null)
               .AddAnyState("cast", "cast", null)
               .AddAnyState("hurt", "hurt", null)
               .AddAnyState("hurt_H", "hurt", null)
               .AddAnyState("mfpz", "mfpz", null)
               .AddAnyState("yqact", "yqact", null)
               .AddAnyState("gaochao", "gaochao", null)
               .AddAnyState("jsbuff", "jsbuff", null)
               .AddAnyState("csdebuff", "csdebuff", null)
               .Build(backend);
    }

    // ========================================================================
    // 抗压 / 露体 / 无力 — 状态感知的动画触发器
    // 三种状态可叠加，必须动态检查组合
    // ========================================================================
    public static void RefreshIdle(Creature creature)
    {
        // Reads the powers live and overwrites the cached flags; these flags are what later Play
        // and Queue calls resolve against.
        var s = GetState(creature);
        s.IsNude  = creature.GetPowerAmount<Mlmllbnl>() > 0;
        s.IsWeak  = creature.GetPowerAmount<Mlyq>() >= 7;
        s.IsDizzy = creature.HasPower<RingingPower>();
        // Drops a backend whose node was freed before any call is made on it.
        if (s.Backend != null && !GodotObject.IsInstanceValid(s.Backend.OwnerNode))
            s.Backend = null;
        if (s.Backend != null)
            s.Backend.Play("idle_loop", true);
    }

    /// <summary>使用绑定了实例的 Backend 播放动画。</summary>
    public static void TriggerAnim(Creature creature, string animName, bool loop = true)
    {
        var s = GetState(creature);
        // 检查 Godot 对象是否已释放，已释放则清除引用
        if (s.Backend != null && !GodotObject.IsInstanceValid(s.Backend.OwnerNode))
            s.Backend = null;
        // With no valid backend the call does nothing; the name is still resolved inside the
        // backend, so "attack" can become attack_H.
        if (s.Backend is { } b) b.Play(animName, loop);
    }

    public static void QueueAnim(Creature creature, string animName, bool loop = true)
    {
        var s = GetState(creature);
        if (s.Backend != null && !GodotObject.IsInstanceValid(s.Backend.OwnerNode))
            s.Backend = null;
        // Same checks as TriggerAnim, but appends to the backend's queue instead of interrupting
        // the current animation.
        if (s.Backend is { } b) b.Queue(animName, loop);
    }

    /// <summary>播放一次 hurt 动画，然后排队回到 idle。</summary>
    public static void TriggerHurt(Creature creature)
    {
        var s = GetState(creature);
        if (s.Backend != null && !GodotObject.IsInstanceValid(s.Backend.OwnerNode))
            s.Backend = null;
        if (s.Backend is { } b)
        {
            // Both steps pass through Resolve, so a nude creature plays hurt_H and then
            // idle_loop_H or xuruo_H.
            b.Play("hurt", false);
            b.Queue("idle_loop", true);
        }
    }

    /// <summary>
    /// Checks power presence live rather than the cached flag, and only the exact name "attack" is
    /// rewritten.
    /// </summary>
    public static string ResolveAttack(Creature creature, string baseAnim)
        => creature.HasPower<Mlmllbnl>() && baseAnim == "attack" ? "attack_H" : baseAnim;

    /// <summary>
    /// Same rule as ResolveAttack, for the exact name "hurt".
    /// </summary>
    public static string ResolveHurt(Creature creature, string baseAnim)
        => creature.HasPower<Mlmllbnl>() && baseAnim == "hurt" ? "hurt_H" : baseAnim;

    /// <summary>
    /// Reads powers live and ignores RingingPower, unlike Resolve, so a dizzy creature that is
    /// neither nude nor weak still gets idle_loop here.
    /// </summary>
    public static string ResolveAnim(Player player, string baseAnim)
    {
        // A null player or creature returns the input name unchanged.
        if (player?.Creature == null) return baseAnim;
        bool isNude  = player.Creature.HasPower<Mlmllbnl>();
        bool isWeak  = player.Creature.GetPowerAmount<Mlyq>() >= 7;

        return baseAnim switch
        {
            "idle_loop" => (isNude && isWeak) ? "xuruo_H"
                         : (isNude)           ? "idle_loop_H"
                         : (isWeak)           ? "xuruo"
                         : "idle_loop",
            _ => baseAnim
        };
    }

    // ========================================================================
    // 6 & 7. 初始卡组与遗物
    // ========================================================================

    [Obsolete]
    protected override IEnumerable<StartingDeckEntry> StartingDeckEntries =>
    [
        new(typeof(Mldj),  4),
        new(typeof(Mlfy),  4),
        new(typeof(Mllz),  1),
        new(typeof(Mldcjb),1),
        new(typeof(Mlcyby),1)

    ];
    
    [Obsolete]
    protected override IEnumerable<Type> StartingRelicTypes =>
    [
        typeof(Mfsnfz),
        typeof(Mlyw)
    ];

    // ========================================================================
    // 8. 联机资源管线 — 攻击特效
    // ========================================================================

    public override List<string> GetArchitectAttackVfx() =>
    [
        "vfx/vfx_attack_blunt",
        "vfx/vfx_heavy_blunt",
        "vfx/vfx_attack_slash",
        "vfx/vfx_bloody_impact",
        "vfx/vfx_rock_shatter"
    ];
}

/// <summary>
/// 状态感知的动画 backend 包装器。
/// 所属生物在首次找到后缓存。
/// </summary>
internal sealed class EvrevelResolvingBackend(IAnimationBackend inner) : IAnimationBackend
{
    /// <summary>
    /// Set on the first successful parent search and never reset, so the wrapper stays tied to that
    /// creature.
    /// </summary>
    private MegaCrit.Sts2.Core.Entities.Creatures.Creature? _cachedCreature;

    /// <summary>
    /// Subscriptions go straight to the inner backend, so handlers see the names the inner backend
    /// raises for the renamed animations it was asked to play.
    /// </summary>
    public event Action<string>? Started     { add => inner.Started     += value; remove => inner.Started     -= value; }
    public event Action<string>? Completed   { add => inner.Completed   += value; remove => inner.Completed   -= value; }
    public event Action<string>? Interrupted { add => inner.Interrupted += value; remove => inner.Interrupted -= value; }

    /// <summary>
    /// The character's validity checks use this node to decide whether a stored backend is still
    /// usable.
    /// </summary>
    public Godot.Node OwnerNode => inner.OwnerNode;

    /// <summary>
    /// Not resolved, so this reports whether the requested name exists, not its rewritten form.
    /// </summary>
    public bool HasAnimation(string animName) => inner.HasAnimation(animName);

    /// <summary>
    /// Resolve runs on every call, so the flags in effect at call time choose the animation.
    /// </summary>
    public void Play(string animName, bool loop)  => inner.Play(Resolve(animName), loop);
    public void Queue(string animName, bool loop) => inner.Queue(Resolve(animName), loop);

    /// <summary>向上遍历父节点查找 NCreature，找到后缓存 Creature 引用。</summary>
    private MegaCrit.Sts2.Core.Entities.Creatures.Creature? FindCreature()
    {
        // Only a found creature is cached; a null result repeats the search on the next call.
        if (_cachedCreature is not null) return _cachedCreature;

        // Walks from the sprite's node up through its parents until an NCreature is found.
        Godot.Node? node = inner.OwnerNode;
        while (node != null) {
            if (node is MegaCrit.Sts2.Core.Nodes.Combat.NCreature nc) {
                _cachedCreature = nc.Entity;
                return _cachedCreature;
            }
            node = node.GetParent();
        }
        return null;
    }

    private string Resolve(string name)
    {
        var creature = FindCreature();
        // Before the visuals are under an NCreature, names pass through unchanged.
        if (creature is null) return name;

        var s = EvrevelCharacter.GetState(creature);
        // 确保 Backend 已绑定（首次播放时兜底）
        if (s.Backend is null)
        {
            // Fallback binding when setup found no NCreature or a stale backend was cleared. The
            // flags are computed only in this branch; otherwise they keep their values from
            // RefreshIdle.
            s.Backend = this;
            s.IsNude  = creature.GetPowerAmount<Mlmllbnl>() > 0;
            s.IsWeak  = creature.GetPowerAmount<Mlyq>() >= 7;
            s.IsDizzy = creature.HasPower<MegaCrit.Sts2.Core.Models.Powers.RingingPower>();
        }

        bool nude  = s.IsNude;
        bool weak  = s.IsWeak;
        bool dizzy = s.IsDizzy;

        // The order of checks sets priority: nude with weak, then nude, then dizzy, then weak. So
        // dizzy and weak give yunxuan, and nude and dizzy give idle_loop_H. When the creature is
        // not nude, every non-idle name passes through unchanged.
        return name switch
        {
            // 空闲：四种组合
            "idle_loop" => (nude && weak) ? "xuruo_H"
                         : (nude)         ? "idle_loop_H"
                         : (dizzy)        ? "yunxuan"
                         : (weak)         ? "xuruo"
                         : "idle_loop",

            // 抗压打击动作
            _ when nude && name == "attack"   => "attack_H",
            _ when nude && name == "hurt"     => "hurt_H",
            _ when nude && name == "csdebuff" => "hurt_H",
            _ when nude && name == "gaochao"  => "hurt_H",
            _ when nude && name == "cast"     => "idle_loop",
            _ when nude && name == "jsbuff"   => "idle_loop",
            _ when nude && name == "mfpz"     => "idle_loop",
            _ when nude && name == "yqact"    => "idle_loop",
            _ => name
        };
    }
}

/// <summary>
/// 实现 ICardOverlayAssetPathContributor 接口：
/// 返回叠加场景的资源路径。
/// </summary>
public sealed class CspyFrameCapability : CardCapability, ICardOverlayContributor, ICardOverlayAssetPathContributor
{
    /// <summary>
    /// Both methods use this one path. The asset-path method returns it for every card using this
    /// capability, while the overlay itself is added only when the card has the Cspy keyword.
    /// </summary>
    public const string OverlayScenePath = "res://EVREVEL/scenes/cards/overlays/cspy.tscn";

    public IEnumerable<CardOverlayContribution> GetCardOverlays(CardOverlayContext context)
    {
        // Cards without the Cspy keyword get an empty sequence, so no overlay is drawn for them.
        if (!context.Card.Keywords.Contains(EVREVEL.Scripts.Keywords.MyKeywords.Cspy))
            return [];

        // The first argument is the contribution's id string and the second is the scene to
        // instance.
        return [CardOverlayContribution.FromScenePath("EVREVEL.cspy-frame", OverlayScenePath)];
    }

    /// <summary>
    /// 返回该卡牌的叠加场景路径。
    /// </summary>
    public IEnumerable<string> GetCardOverlayAssetPaths(CardModel card)
    {
        // 任何使用此 capability 的卡牌都返回叠加场景路径
        return [OverlayScenePath];
    }
}
