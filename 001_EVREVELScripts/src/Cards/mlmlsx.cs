/*
 * Defines a common Attack card whose play goes either one way or the other, picked at play time: a
 * single hit on the chosen enemy, or, when the owner holds the Mlzssj relic and at least two
 * enemies are hittable, a chain of hits. The chain starts at the chosen enemy and then visits
 * every other hittable enemy, each throw starting from the creature hit before it. Both paths then
 * shuffle Cszz copies into random spots of the draw pile. Damage and copy count live in fields
 * that OnUpgrade raises and mirrors into the dynamic vars, which the attack and the add step read
 * back.
 */
using Godot;
using MegaCrit.Sts2.Core.Assets;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Logging;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes;
using MegaCrit.Sts2.Core.Nodes.Cards;
using MegaCrit.Sts2.Core.Nodes.Cards.Holders;
using MegaCrit.Sts2.Core.Nodes.CommonUi;
using MegaCrit.Sts2.Core.Nodes.Osk;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Nodes.Vfx.Backgrounds;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Timeline;
using MegaCrit.Sts2.Core.Timeline.Epochs;
using MegaCrit.Sts2.Core.Nodes.TopBar;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Context;
using MegaCrit.Sts2.Core.DevConsole;
using MegaCrit.Sts2.Core.GameActions;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Map;
using MegaCrit.Sts2.Core.Odds;
using MegaCrit.Sts2.Core.Random;
using MegaCrit.Sts2.Core.Rooms;
using MegaCrit.Sts2.Core.Runs;
using MegaCrit.Sts2.Core.Saves.Runs;
using MegaCrit.Sts2.Core.Sounds;
using MegaCrit.Sts2.Core.TestSupport;
using MegaCrit.Sts2.Core.ValueProps;
using MegaCrit.Sts2.Core.Vfx;
using STS2RitsuLib.Cards;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Combat.SecondaryResources;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Relics;

namespace EVREVEL.Scripts.Cards;

/// <summary>
/// Combat card for the Evrevel pool. It deals one hit, or chains one hit through every hittable
/// enemy when the owner holds Mlzssj and there are at least two of them. Either way it then adds
/// Cszz copies to the draw pile.
/// </summary>
[RegisterCard(typeof(EvrevelCardPool))]
public class Mlmlsx : ModCardTemplate
{
    /// <summary>
    /// Starts at 1 and is read through MaxUpgradeLevel, so by default the card can be upgraded
    /// once; SetMaxUpgradeLevel or a loaded save can change that cap.
    /// </summary>
    private int _maxUpgradeLevel = 1;
    private const int energyCost = 1;
    private const CardType type = CardType.Attack;
    private const CardRarity rarity = CardRarity.Common;
    private const TargetType targetType = TargetType.AnyEnemy;
    private const bool shouldShowInCardLibrary = true;
    /// <summary>
    /// Marked as saved so a changed upgrade cap survives a save and reload of the run.
    /// </summary>
    [SavedProperty]
    public int SavedMaxUpgradeLevel
    {
        get => _maxUpgradeLevel;
        set => _maxUpgradeLevel = value;
    }

    public override int MaxUpgradeLevel => _maxUpgradeLevel;
    public void SetMaxUpgradeLevel(int value)
    {
        _maxUpgradeLevel = value;
    }


    /// <summary>
    /// Built from the current field values, so the 9 damage and 2 cards here are the unupgraded
    /// base that OnUpgrade later raises.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars
    {
        get =>
        [
            ModCardVars.Computed(
                key: "ManaCost",
                baseValue: BaseManaCost,
                compute: (card, target) =>
                {
                    // 获取玩家的攻击力
                    var owner = card?.Owner?.Creature;
                    // The Mlxhtz power's amount on the owner reduces the ManaCost value, floored
                    // at zero: with BaseManaCost 2, an amount of 1 gives 1 and an amount of 3
                    // gives 0; a missing owner or power counts as 0 and leaves 2.
                    var mlxhtzAmount = owner?.GetPowerAmount<Mlxhtz>() ?? 0;

                    // 根据攻击力计算费用
                    return mlxhtzAmount > 0 
                        ? Math.Max(0, BaseManaCost - mlxhtzAmount)  // 攻击力>0时按攻击力减费
                        : BaseManaCost;                              // 攻击力=0时费用为2
                }
            ),
            new DamageVar(_damageAmount, ValueProp.Move),
            new CardsVar(_addCount),
        ];
    }

    public override IEnumerable<CardKeyword> CanonicalKeywords =>
    [
        MyKeywords.Mltx,
        MyKeywords.Cspy // 穿盐
    ];

    public override CardAssetProfile AssetProfile => new CardAssetProfile(
        PortraitPath: "res://EVREVEL/ui/cards/mlmlsx.png", // 卡图路径
        AttackFramePath: GetFramePathByType(), // 卡框路径
        OverlayScenePath: "res://EVREVEL/scenes/cards/overlays/cspy.tscn" // 穿盐动效
    );

    /// <summary>
    /// The type constant is Attack, so this always resolves to the attack frame.
    /// </summary>
    private string GetFramePathByType()
    {
        return type switch
        {
            CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
            CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
            CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
            _ => "res://EVREVEL/ui/kakuang/skill.png"
        };
    }

    private int _damageAmount = 9;
    private int _addCount = 2; // 加入的通报牌数量

    private const int BaseManaCost = 2; // 所有副本统一基础费用

    public Mlmlsx() : base(
        energyCost, // 能量消耗=1
        type, // 牌的类型=攻击
        rarity, // 牌的稀有度=普通
        targetType,
        shouldShowInCardLibrary
    )
    {
            // Registers the secondary mana cost at BaseManaCost on the card, next to its energy
            // cost of 1.
            this.SecondaryCosts().Set(ManaConstants.FullId, BaseManaCost);
    }

    // 附加悬浮提示（显示通报悬浮框）
    protected override IEnumerable<IHoverTip> AdditionalHoverTips => new[]
    {
        HoverTipFactory.FromCard<Cszz>(showDynamicValues: false) // 不显示动态数值
    };

    /// <summary>
    /// Returns the field, so after an upgrade this is 3 rather than 2.
    /// </summary>
    private int GetAddCount()
    {
        return _addCount;
    }

    /// <summary>
    ///     检查玩家是否拥有MLzssj遗物
    /// </summary>
    private bool HasMlzssjRelic()
    {
        // The card only tests whether the relic is present; the relic's own state plays no part.
        var relic = Owner.GetRelic<Mlzssj>();
        return relic != null;
    }

    /// <summary>
    /// 播放进攻音效
    /// </summary>
    private void PlayAttackSound()
    {
        // 加载音效文件
        var attackSoundStream = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mledgx.mp3");
        if (attackSoundStream != null)
        {
            // Each call builds a new player that frees itself when the clip ends, so overlapping
            // hits in the chain each get their own sound.
            var player = new AudioStreamPlayer
            {
                Stream = attackSoundStream
            };

            // 设置播放完成后自动移除
            player.Finished += () => player.QueueFree();

            // 添加到场景中播放
            NCombatRoom.Instance?.AddChildSafely(player);
            player.Play();
        }
    }

    /// <summary>
    /// 播放飞刀VFX
    /// </summary>
    /// <param name="from">起点生物</param>
    /// <param name="to">终点生物</param>
    private void PlayShivVfx(Creature from, Creature to)
    {
        var shivColor = new Color("cc68ff"); // 紫色调
        
        // 创建飞刀VFX
        var shivVfx = NShivThrowVfx.Create(from, to, shivColor);
        // Squashing only the Y axis to 0.3 thins the trail while keeping its length from source to
        // target.
        if (shivVfx != null)
        {
            // 压扁飞刀，让轨迹变细（×0.3）
            shivVfx.Scale = new Vector2(1f, 0.3f);
            
            // 添加到战斗容器
            NCombatRoom.Instance?.CombatVfxContainer?.AddChildSafely(shivVfx);
        }
    }

    /// <summary>
    /// Throws if the play has no target, since both branches aim the first hit at it.
    /// </summary>
    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // 播放施放动画
        ArgumentNullException.ThrowIfNull(cardPlay.Target, "cardPlay.Target");
        await CreatureCmd.TriggerAnim(Owner.Creature, "Cast", Owner.Character.CastAnimDelay);
        // Leaving here also skips adding the Cszz copies, so without a combat state the play only
        // shows the cast animation.
        if (CombatState == null) return;

        // 获取当前战斗中的所有敌人
        var allEnemies = CombatState.HittableEnemies.ToList();
        var primaryTarget = cardPlay.Target;
        
        // 检查是否拥有遗物
        var hasMlzssj = HasMlzssjRelic();
        
        // 如果没有遗物或者只有0/1个敌人
        if (!hasMlzssj || allEnemies.Count <= 1)
        {
            // 攻击目标
            PlayShivVfx(Owner.Creature, primaryTarget);
            PlayAttackSound();
            // Reads the damage var rather than the field, so the hit uses 9 before an upgrade and
            // 13 after it.
            await DamageCmd.Attack(DynamicVars.Damage.BaseValue)
                .FromCard(this, cardPlay)
                .Targeting(primaryTarget)
                .WithHitFx("vfx/vfx_starry_impact")
                .Execute(choiceContext);
        }
        else
        {
            // 有多个敌人（≥2个）且拥有遗物：每个敌人都会飞刀，第一个飞向目标，其余按顺序依次飞向
            // 创建攻击列表，第一个总是主要目标
            var targetsToAttack = new List<Creature>();
            // The chosen enemy is always hit first; the rest follow in HittableEnemies order with
            // the chosen one filtered out, so it is never hit twice.
            targetsToAttack.Add(primaryTarget); // 第一个攻击主要目标
            
            // 添加其他敌人（排除主要目标）
            var otherEnemies = allEnemies.Where(enemy => enemy != primaryTarget);
            targetsToAttack.AddRange(otherEnemies);
            
            // 依次攻击每个敌人
            var previousSource = Owner.Creature; // 第一个攻击者是玩家
            
            // Each enemy takes one full hit of the same damage; with three enemies that is three
            // hits, thrown player to target, target to second, second to third.
            for (int i = 0; i < targetsToAttack.Count; i++)
            {
                // The throw starts from the creature hit just before, and the 100 ms pause after
                // each hit spaces the throws out in time.
                var currentTarget = targetsToAttack[i];
                
                // 播放飞刀VFX
                PlayShivVfx(previousSource, currentTarget);
                
                // 播放攻击音效
                PlayAttackSound();
                
                // 执行攻击
                await DamageCmd.Attack(DynamicVars.Damage.BaseValue)
                    .FromCard(this, cardPlay)
                    .Targeting(currentTarget)
                    .WithHitFx("vfx/vfx_starry_impact")
                    .Execute(choiceContext);
                
                // 添加短暂延迟，让攻击有节奏感
                await Task.Delay(100);
                
                // 下一个攻击者是刚才攻击的目标
                previousSource = currentTarget;
            }
        }

        // 将通报加入抽牌堆
        var count = GetAddCount();
        // Runs after either attack path and puts count Cszz copies at random positions in the
        // owner's draw pile, with a preview.
        await CardPileCmd.AddToCombatAndPreview<Cszz>(
            this.Owner.Creature.ToSingleEnumerable(),
            PileType.Draw,
            count,
            this.Owner,
            CardPilePosition.Random
        );
    }

    /// <summary>
    /// Raises damage from 9 to 13 and the copy count from 2 to 3, writing each into its dynamic var
    /// so OnPlay and the card text pick up the new values.
    /// </summary>
    protected override void OnUpgrade()
    {
        // 升级时伤害变量+4
        _damageAmount += 4;
        DynamicVars.Damage.BaseValue = _damageAmount;
        // 升级时牌数量变量+1
        _addCount += 1;
        DynamicVars.Cards.BaseValue = _addCount;
    }
}
