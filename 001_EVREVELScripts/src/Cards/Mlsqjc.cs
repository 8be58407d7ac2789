/*
 * Defines a one-cost common skill card that targets a single enemy, strips all of that enemy's
 * block, turns the removed block into Mlmd stacks, then adds Vulnerable. The Mlmd amount is the
 * removed block, doubled when the playing creature has the Mlmllbnl power. The computed
 * NumbnessAmount variable applies the same rule so the card text can show the number before the
 * card is played. Upgrading raises the Vulnerable amount from 2 to 4 and writes it into the
 * VulnerableCount variable, so OnPlay and the description read the same value.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Localization.Formatters;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Saves.Runs;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using System.Threading.Tasks;
using Godot;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]  // [自动注册] 标记此类为需要自动注册的卡牌，类型为 EvrevelCardPool
public class Mlsqjc : ModCardTemplate  // 继承 ModCardTemplate 卡牌基类
{
    private const int energyCost = 1;
    private const CardType type = CardType.Skill;
    private const CardRarity rarity = CardRarity.Common;
    private const TargetType targetType = TargetType.AnyEnemy;
    private const bool shouldShowInCardLibrary = true;

    private int _maxUpgradeLevel           = 1;  // 最大升级等级（内部字段，可被存档保存）
    /// <summary>
    /// Vulnerable stacks applied by OnPlay; it starts at 2, OnUpgrade adds 2, and the
    /// VulnerableCount variable is seeded from it.
    /// </summary>
    private int  _vulnerableAmount = 2;

    [SavedProperty]  // 属性会被存档系统自动保存
    public int SavedMaxUpgradeLevel        // 属性名：SavedMaxUpgradeLevel（供存档系统序列化）
    {
        get => _maxUpgradeLevel;            // get: 返回内部字段值
        set => _maxUpgradeLevel = value;    // set: 设置内部字段值
    }

    public override int MaxUpgradeLevel => _maxUpgradeLevel;  // 重写基类属性：返回当前最大升级等级值

    /// <summary>
    /// Lets other code change how many times this card can be upgraded; the value feeds
    /// MaxUpgradeLevel and is stored through SavedMaxUpgradeLevel.
    /// </summary>
    public void SetMaxUpgradeLevel(int value)
    {
        _maxUpgradeLevel = value;   // 设置最大升级等级
    }

    protected override IEnumerable<DynamicVar> CanonicalVars =>  // 重写 CanonicalVars 属性：定义卡牌的动态变量列表
        [
         new DynamicVar("EVREVEL-MLLQZB-MANA-REWARD",0M).WithSharedTooltip("EVREVEL-MLLQZB-EXTRA","static_hover_tips"),
        new IntVar("VulnerableCount", _vulnerableAmount),
    ModCardVars.Computed("NumbnessAmount", 0m, delegate(CardModel? card, global::MegaCrit.Sts2.Core.Entities.Creatures.Creature? target)
                {
                    if (card == null)
                    {
                        return 0m;
                    }

                    if (target == null)
                    {
                        return 0m;
                    }

                    int targetBlock = target.Block;
                    global::MegaCrit.Sts2.Core.Entities.Creatures.Creature? creature = card.Owner?.Creature;
                    if (creature != null && creature.HasPower<Mlmllbnl>())
                    {
                        return targetBlock * 2;
                    }
                    else
                    {
                        return targetBlock;
                    }
                }, null)
        ];

    public override IEnumerable<CardKeyword> CanonicalKeywords =>  // 重写 CanonicalKeywords 属性：定义卡牌的关键词
        new[] {
            MyKeywords.Yqtx
        };

    protected override IEnumerable<IHoverTip> AdditionalHoverTips =>  // 重写 AdditionalHoverTips 属性：定义卡牌的额外提示
        new[]
        {
            HoverTipFactory.FromPower<Mlmd>(),
             HoverTipFactory.FromPower<VulnerablePower>(),HoverTipFactory.FromPower<Mlmllbnl>()
        };

    protected override bool IsPlayable => base.IsPlayable;


    public Mlsqjc() : base(
        energyCost,
        type,
        rarity,
        targetType,
        shouldShowInCardLibrary)
    {
    }  // 构造函数，调用基类构造函数，设置能量消耗、卡牌类型、稀有度、目标类型等

    public override CardAssetProfile AssetProfile  // 重写 AssetProfile 属性：定义卡牌的资源给谁
    {
        get
        {
            var port = "res://EVREVEL/ui/cards/mlsqjc.png";
            return new CardAssetProfile(
                PortraitPath: port,
                FramePath: GetFramePathByType()
            );
        }
    }

    /// <summary>
    /// Picks the frame image from the card type; because type is the constant Skill here, the skill
    /// frame is returned.
    /// </summary>
    private string GetFramePathByType()
    {
        return type switch
        {
            CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
            CardType.Skill  => "res://EVREVEL/ui/kakuang/skill.png",
            CardType.Power  => "res://EVREVEL/ui/kakuang/power.png",
            _               => "res://EVREVEL/ui/kakuang/skill.png"
        };
    }

    
    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)  // 重写 OnPlay 方法：卡牌打出时的效果处理，异步方法
    {
        // The card targets any enemy, so a play without a target throws before any animation or
        // effect runs.
        ArgumentNullException.ThrowIfNull(cardPlay.Target, "cardPlay.Target");
        Creature target = cardPlay.Target;  // 获取目标生物
        await CreatureCmd.TriggerAnim(Owner.Creature, "yqact", this.Owner.Character.CastAnimDelay);
        // The smoke effect is only visual and is skipped when there is no combat room or no node
        // for the target; the gameplay steps below still run.
        NCreature? creatureNode = NCombatRoom.Instance?.GetCreatureNode(target);
        if (creatureNode != null)
        {
            var vfxColor = new Color("ff69b4");
            NGaseousImpactVfx? vfx = NGaseousImpactVfx.Create(creatureNode.VfxSpawnPosition, vfxColor);  // 在目标生物位置生成烟雾特效（NGaseousImpactVfx）
            NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(vfx);  // 将特效添加到战斗 VFX 容器中
        }

        // Block is read before it is removed, so the Mlmd amount is based on what the enemy had.
        // With 7 block, the enemy drops to 0 and gets 7 Mlmd, or 14 if the owner has Mlmllbnl.
        var blockAmount = target.Block;
        if (blockAmount > 0)  // 防御大于0则
        {
            await CreatureCmd.LoseBlock(choiceContext, target, blockAmount);  // 失去这些防御
        }

        var mlmdAmount = blockAmount;
        if (Owner.Creature.HasPower<Mlmllbnl>())
        {
            mlmdAmount = blockAmount * 2;
        }


        // With no block to strip the amount is 0 and no Mlmd is applied, but Vulnerable below is
        // still added.
        if (mlmdAmount > 0)
        {
            await PowerCmd.Apply<Mlmd>(choiceContext,  target, mlmdAmount, Owner.Creature, this);
        }

        int addVul = _vulnerableAmount;   

        if (addVul > 0)
        {
            await PowerCmd.Apply<VulnerablePower>(choiceContext,  target, addVul, Owner.Creature, this);
        }

    }

    protected override void OnUpgrade()
    {
        _vulnerableAmount += 2;
        // Keeps the displayed VulnerableCount in step with the field OnPlay uses.
        DynamicVars["VulnerableCount"].BaseValue = _vulnerableAmount;
    }
}
