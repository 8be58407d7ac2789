/*
 * Defines a two-cost attack that hits all enemies for a base of 15 plus a bonus of 10% of that
 * base for each card its owner has already finished playing this turn. The base sits in the
 * CalculationBase variable, which the damage multiplier reads back, and upgrading raises it by
 * five. OnPlay runs the animation, sound, vignette and one knife effect per hittable enemy, then
 * executes the attack. It then applies Mljqzs to every damage result with unblocked damage: one
 * stack normally, two once upgraded.
 */
using System.Collections.Generic;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Utils;
using Godot;
using EVREVEL.Scripts.Powers;
using MegaCrit.Sts2.Core.Animation;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Commands.Builders;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Characters;
using MegaCrit.Sts2.Core.Nodes;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.ValueProps;
using System.Linq;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Saves.Runs;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mlhfly : ModCardTemplate
{
    // 基础设定  
    private const int energyCost = 2;

    private const CardType type = CardType.Attack;

    private const CardRarity rarity = CardRarity.Uncommon;

    private const TargetType targetType = TargetType.AllEnemies;

    private const bool shouldShowInCardLibrary = true;

    /// <summary>
    /// Mljqzs stacks applied per damage result with unblocked damage; UpgradedMljqzsStacks replaces
    /// this once the card is upgraded.
    /// </summary>
    private const int MljqzsStacks = 1;

    private const int UpgradedMljqzsStacks = 2;

    // 初始变量设置  
    private int _maxUpgradeLevel = 1;

    // 存储升级次数  
    [SavedProperty]
    public int SavedMaxUpgradeLevel { get => _maxUpgradeLevel; set => _maxUpgradeLevel = value; }
    /// <summary>
    /// Starting damage, copied into CalculationBase when the vars are built and written there again
    /// after OnUpgrade adds 5.
    /// </summary>
    private int _baseDamage = 15;

    // 获取卡牌最大升级等级  
    public override int MaxUpgradeLevel => _maxUpgradeLevel;

    // 保留动态设置升级等级的方法，确保向下兼容  
    public void SetMaxUpgradeLevel(int value)
    {
        _maxUpgradeLevel = value;
    }

    // 卡牌的动态变量  
    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new DynamicVar("EVREVEL-MLHFLY-MANA-REWARD", 0m).WithSharedTooltip("EVREVEL-MLHFLY-EXTRA", "static_hover_tips"),
        new CalculationBaseVar(_baseDamage),
        new ExtraDamageVar(1m),
        new CalculatedDamageVar(ValueProp.Move)
            .WithMultiplier((card, _) =>
            {
                // With no card there is nothing to scale, so the bonus is zero.
                if (card == null) return 0m;
                
                // 计算前面打出的乱局扩散张数  
                var combat = CombatManager.Instance;
                
                // Counts this owner's finished card plays this turn; the current play is not yet
                // in the finished history, so it is not counted, and the result never drops
                // below zero.
                int previousCards = System.Math.Max(0,
                    combat.History.CardPlaysFinished.Count(e =>
                        e.HappenedThisTurn(card.CombatState) &&
                        e.CardPlay.Card.Owner == card.Owner));
                
                // 每张额外伤害 = 最初伤害 * 10%  
                int baseDamageVal = (int)card.DynamicVars.CalculationBase.BaseValue;
                // Every finished play by the same owner counts, whatever the card. Example: base
                // 15 with three earlier plays gives 15 * 3 * 0.10 = 4.5, and an upgraded base of
                // 20 gives 6. The base is truncated to an int before multiplying.
                return baseDamageVal * previousCards * (decimal)DamageIncreasePerCard;
            })
    ];

    // 获取卡牌基础关键词  
    public override IEnumerable<CardKeyword> CanonicalKeywords =>
    [
        MyKeywords.Mlfl
    ];

    // 获取卡牌基础标签  
    protected override HashSet<CardTag> CanonicalTags =>
    [
        CardTag.Strike
    ];

    // 提示框设置  
    protected override IEnumerable<IHoverTip> AdditionalHoverTips => 
    [
        HoverTipFactory.FromPower<Mljqzs>(),
    ];
    
    // 设置卡框样式  
    public override CardAssetProfile AssetProfile => new(
        "res://EVREVEL/ui/cards/Mlhfly.png",
        null, 
        GetFramePathByType()
    );
    
    /// <summary>
    /// type is fixed to Attack, so the attack frame is used.
    /// </summary>
    private string GetFramePathByType() => type switch
    {
        CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
        CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
        CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
        _ => "res://EVREVEL/ui/kakuang/attack.png"
    };
    
    /// <summary>
    /// Converted to decimal inside the multiplier, where 0.10f becomes exactly 0.1.
    /// </summary>
    private const float DamageIncreasePerCard = 0.10f;

    // 构造参数  
    public Mlhfly() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
    {
    }

    // 播放攻击动画音效的私有方法  
    private void PlaySound()
    {
        var sound = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mlwxz.mp3");
        if (sound != null)
        {
            // The player frees itself once finished and is added to the combat room only if one
            // exists.
            var player = new AudioStreamPlayer();
            player.Stream = sound;
            player.Finished += () => player.QueueFree();
            NCombatRoom.Instance?.AddChildSafely(player);
            player.Play();
        }
    }

    // 定义卡牌效果（攻击）  
    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // Without a combat state there are no enemies to target, so the play does nothing, not
        // even its animation.
        if (CombatState == null)
        {
            return;
        }

        await CreatureCmd.TriggerAnim(Owner.Creature, "attack", Owner.Character.CastAnimDelay);
        PlaySound();

        Color vignetteColor = new Color("FF3300");

        // The vignette goes on the global UI rather than the combat room and is skipped if
        // creation returns null.
        var vignette = NSmokyVignetteVfx.Create(vignetteColor, vignetteColor);
        if (vignette != null)
            NRun.Instance?.GlobalUi.AddChildSafely(vignette);
        
        // 为每个敌人添加飞刀特效  
        var enemies = CombatState.HittableEnemies.ToList();
        // The enemy list is a snapshot taken before the attack, so each hittable enemy gets one
        // knife visual; the knives are only visual, and the damage comes from the attack command
        // below.
        foreach (var enemy in enemies)
        {
            var knifeVfx = NShivThrowVfx.Create(Owner.Creature, enemy, new Color("FF3300"));
            if (knifeVfx != null)
            {
                knifeVfx.Scale = new Vector2(1.5f, 1.5f);
                NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(knifeVfx);
            }
        }

        // 攻击步骤  
        AttackCommand attackCommand = await DamageCmd.Attack(DynamicVars.CalculatedDamage)
            .FromCard(this)
            .TargetingAllOpponents(CombatState)
            .WithHitFx("vfx/vfx_attack_slash",
                "FF3300")
            .Execute(choiceContext);

        // 获取升级后的数值
        int mljqzsAmount = IsUpgraded ? UpgradedMljqzsStacks : MljqzsStacks;

        // 给敌人添加乱局效果  
        foreach (var result in attackCommand.Results)
        {
            // Results are nested collections of damage results, and each entry with unblocked
            // damage above zero gets one Mljqzs application, so an enemy whose block absorbed
            // everything gets none.
            foreach (var dr in result)
            {
                if (dr.UnblockedDamage > 0)
                {
                    await PowerCmd.Apply<Mljqzs>(choiceContext, dr.Receiver, mljqzsAmount, Owner.Creature, this);
                }
            }
        }
    }

    // 卡牌升级逻辑  
    protected override void OnUpgrade()
    {
        // Raises the base from 15 to 20; writing it into CalculationBase also raises the per-card
        // bonus from 1.5 to 2 per earlier play.
        _baseDamage += 5;
        // 动态伤害总和为 = 基础伤害 + 额外伤害  
        DynamicVars.CalculationBase.BaseValue = _baseDamage;
    }
}
