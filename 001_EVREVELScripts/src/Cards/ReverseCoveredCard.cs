/*
 * Playing this card on an enemy triggers the owner's cast animation, a sound and a gold burst on
 * the target, then rolls the run's combat RNG to decide how CoveredPower, InterceptPower and
 * Mlmmtz are split between the owner and the target. In the reversed branch the owner gets
 * CoveredPower and the target gets InterceptPower plus Mlmmtz; otherwise the owner takes
 * InterceptPower plus Mlmmtz and the target gets CoveredPower. ApplyMlmmtzLowest only ever lowers
 * or adds Mlmmtz, never raises an existing stack. The upgrade cap lives in one field that is
 * exposed for saving and for external setting.
 */
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Random;
using MegaCrit.Sts2.Core.Saves.Runs;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using EVREVEL.Scripts.DynamicVars;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;

namespace EVREVEL.Scripts.Cards;

/// <summary>
///     [20%概率] 自身[覆盖]，指定敌方[拦截]并施加Mlmmtz（基础90/升级75，若已有则取较低值）
///     [80%概率] 自身[拦截]并施加Mlmmtz（基础90/升级75，若已有则取较低值），指定敌方[覆盖]
/// </summary>
[RegisterCard(typeof(EvrevelCardPool))]
public class ReverseCoveredCard() : ModCardTemplate(energyCost,
    type,
    rarity,
    targetType,
    showInCardLibrary)
{
    // === 卡牌属性参数 ===
    private const int energyCost = 1;
    private const CardType type = CardType.Skill;
    private const CardRarity rarity = CardRarity.Rare;
    private const TargetType targetType = TargetType.AnyEnemy;
    private const bool showInCardLibrary = true;
    /// <summary>
    /// OnPlay compares rng.NextInt(100) against this value and takes the reversed branch when the
    /// roll is below it, so 20 means 20 of the 100 possible results.
    /// </summary>
    private const int ReverseChancePercent = 20;
    /// <summary>
    /// This value is a ceiling, not an increment: ApplyMlmmtzLowest brings an existing Mlmmtz stack
    /// down to it, so the upgraded 75 is the stronger cap.
    /// </summary>
    private const int BaseMlmmtzAmount = 90;
    private const int UpgradedMlmmtzAmount = 75;

    // === 可升级标记 ===
    private int _maxUpgradeLevel = 1;

    /// <summary>
    /// Reads and writes the same field as MaxUpgradeLevel, so a cap set through SetMaxUpgradeLevel
    /// travels with whatever persists SavedProperty members.
    /// </summary>
    [SavedProperty]
    public int SavedMaxUpgradeLevel
    {
        get => _maxUpgradeLevel;
        set => _maxUpgradeLevel = value;
    }

    /// <summary>
    /// Defaults to 1 until SetMaxUpgradeLevel or SavedMaxUpgradeLevel changes the backing field.
    /// </summary>
    public override int MaxUpgradeLevel => _maxUpgradeLevel;

    public void SetMaxUpgradeLevel(int value)
    {
        _maxUpgradeLevel = value;
    }

    public override CardMultiplayerConstraint MultiplayerConstraint => CardMultiplayerConstraint.Multiplayer;

    /// <summary>
    /// BsjsVar and MlxhVar are built from the same constants OnPlay uses, so these values and the
    /// card's behaviour stay in step only while both read those constants.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new DynamicVar("EVREVEL-MLDR03-MANA-REWARD", 0)
            .WithSharedTooltip("EVREVEL-MLDR03-EXTRA", "static_hover_tips"),
        new BsjsVar(ReverseChancePercent),
        new MlxhVar(BaseMlmmtzAmount),
    ];

    public override IEnumerable<CardKeyword> CanonicalKeywords =>
        [MyKeywords.Yqtx];

    protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
        [HoverTipFactory.FromPower<Mlmmtz>()];

    protected override bool IsPlayable =>
        base.IsPlayable;

    public override CardAssetProfile AssetProfile => new(
        PortraitPath: "res://EVREVEL/ui/cards/mldr03.png",
        NPortraitPath: null,
        FramePath: GetFramePathByType(),
        BannerPath: null,
        TextEnergyCostPath: null,
        TextStarCostPath: null,
        EnergyIconPath: null,
        EnergyIconGrayscalePath: null,
        EnergyIconTexture: null,
        EnergyIconInsufficientTexture: null);

    /// <summary>
    /// Because type is the constant Skill, this always yields the skill frame; the other arms
    /// matter only if that constant changes.
    /// </summary>
    private string GetFramePathByType() => type switch
    {
        CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
        CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
        CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
        _ => "res://EVREVEL/ui/kakuang/skill.png"
    };

    /// <summary>
    /// The player removes itself from the scene when playback finishes, so repeated casts do not
    /// leave idle nodes behind; a failed load just skips the sound.
    /// </summary>
    private void PlayCastSound()
    {
        var stream = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mlfangyu.mp3");
        if (stream == null) return;

        var player = new AudioStreamPlayer();
        player.Stream = stream;
        player.Finished += () => player.QueueFree();

        NCombatRoom.Instance?.AddChildSafely(player);
        player.Play();
    }

    private int GetTargetMlmmtzAmount()
    {
        return IsUpgraded ? UpgradedMlmmtzAmount : BaseMlmmtzAmount;
    }

    /// <summary>
    /// Worked cases with targetAmount 90: no Mlmmtz gives +90; 120 gives −120 then +90, leaving 90;
    /// 60 or exactly 90 leaves the stack untouched.
    /// </summary>
    private async Task ApplyMlmmtzLowest(PlayerChoiceContext choiceContext, Creature target, int targetAmount)
    {
        var currentMlmmtz = target.GetPowerAmount<Mlmmtz>();
        if (currentMlmmtz == 0)
        {
            await PowerCmd.Apply<Mlmmtz>(choiceContext, target, targetAmount, Owner.Creature, this);
        }
        else if (currentMlmmtz > targetAmount)
        {
            await PowerCmd.Apply<Mlmmtz>(choiceContext, target, -currentMlmmtz, Owner.Creature, this);
            await PowerCmd.Apply<Mlmmtz>(choiceContext, target, targetAmount, Owner.Creature, this);
        }
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // A missing target throws here; a self-target then returns before any animation, sound or
        // power is applied.
        ArgumentNullException.ThrowIfNull(cardPlay.Target, nameof(cardPlay.Target));
        var target = cardPlay.Target;
        var targetIsOwner = target == Owner.Creature;
        if (targetIsOwner) return;

        await CreatureCmd.TriggerAnim(Owner.Creature, "mfpz", Owner.Character.CastAnimDelay);
        PlayCastSound();

        // When the creature node cannot be found, only the visual bursts are skipped; the powers
        // below are still applied.
        var targetNode = NCombatRoom.Instance?.GetCreatureNode(target);
        if (targetNode != null)
        {
            var castVfx = NGaseousImpactVfx.Create(targetNode.VfxSpawnPosition, new Color("FFD700"));
            NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(castVfx);
        }

        // Drawing from the run-state RNG rather than a fresh random source ties the branch choice
        // to the run's own generator.
        var rng = Owner.RunState.Rng.CombatCardGeneration;
        var isReverse = rng.NextInt(100) < ReverseChancePercent;
        var targetMlmmtzAmount = GetTargetMlmmtzAmount();

        if (isReverse)
        {
            await PowerCmd.Apply<CoveredPower>(choiceContext, Owner.Creature, 1, Owner.Creature, this);
            await PowerCmd.Apply<InterceptPower>(choiceContext, target, 1, Owner.Creature, this);
            // In the reversed branch the Mlmmtz cap lands on the enemy together with
            // InterceptPower.
            await ApplyMlmmtzLowest(choiceContext, target, targetMlmmtzAmount);

            if (targetNode != null)
            {
                var interceptVfx = NGaseousImpactVfx.Create(targetNode.VfxSpawnPosition, new Color("FF69B4"));
                NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(interceptVfx);
            }
        }
        else
        {
            await PowerCmd.Apply<InterceptPower>(choiceContext, Owner.Creature, 1, Owner.Creature, this);
            // In the normal branch the cap goes to the owner, matching the InterceptPower just
            // applied to the owner.
            await ApplyMlmmtzLowest(choiceContext, Owner.Creature, targetMlmmtzAmount);
            await PowerCmd.Apply<CoveredPower>(choiceContext, target, 1, Owner.Creature, this);

            if (targetNode != null)
            {
                var coveredVfx = NGaseousImpactVfx.Create(targetNode.VfxSpawnPosition, new Color("4488ff"));
                NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(coveredVfx);
            }
        }
    }

    protected override void OnUpgrade()
    {
        // This only updates the displayed value; the amount actually applied comes from
        // GetTargetMlmmtzAmount, which checks IsUpgraded directly.
        DynamicVars["EVREVEL-Mlxh"].BaseValue = UpgradedMlmmtzAmount;
    }
}
