/*
 * Defines a one-cost rare Attack that turns an enemy's Mlmd stacks into damage. On play, it first
 * deals direct damage equal to the stacks scaled by a percentage multiplier. It then hits the
 * target in rounds, each based on its current HP and the remaining stacks, removing a quarter of
 * the stacks (at least one) per round until none remain or the target dies. If the owner has
 * Mlmllbnl, half the HP the main target lost is dealt to every other living hittable enemy. A
 * computed TotalDamagePreview runs the same arithmetic without side effects, and upgrading raises
 * the multiplier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Characters;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Saves.Runs;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.DynamicVars;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Cards;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Csyjel()
    : ModCardTemplate(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
{
    private const int energyCost = 1;
    private const CardType type = CardType.Attack;
    private const CardRarity rarity = CardRarity.Rare;
    private const TargetType targetType = TargetType.AnyEnemy;
    private const bool shouldShowInCardLibrary = true;

    /// <summary>
    /// The saved property, MaxUpgradeLevel and SetMaxUpgradeLevel all share _maxUpgradeLevel, which
    /// starts at 1.
    /// </summary>
    [SavedProperty] public int SavedMaxUpgradeLevel { get => _maxUpgradeLevel; set => _maxUpgradeLevel = value; }

    private int _maxUpgradeLevel = 1;
    
    public override int MaxUpgradeLevel => _maxUpgradeLevel;

    public void SetMaxUpgradeLevel(int value)
    {
        _maxUpgradeLevel = value;
    }
    
    /// <summary>
    /// This is the percentage applied to Mlmd stacks for the direct hit: 100 means one damage per
    /// stack, and each upgrade adds 100. OnPlay reads this field while the preview reads the
    /// DirectDamageMultiplier var, so OnUpgrade has to keep both in step.
    /// </summary>
    private int _directDamageMultiplier = 100; 
    
    /// <summary>
    /// The ground-fire vfx asset paths are listed as extra run assets because PlayFireEffect
    /// creates that effect.
    /// </summary>
    protected override IEnumerable<string> ExtraRunAssetPaths => NGroundFireVfx.AssetPaths;
    
    protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
    [
        HoverTipFactory.FromPower<Mlmd>(),
        HoverTipFactory.FromPower<Mlmllbnl>(),
    ];
    
    public override IEnumerable<CardKeyword> CanonicalKeywords =>
    [
        MyKeywords.Yqtx
    ];
    
    /// <summary>
    /// The IntVar is seeded from the field when these vars are built, and the computed preview
    /// reads it back by key.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new DynamicVar("EVREVEL-CSYJEL-EXTRA", decimal.Zero)
            .WithSharedTooltip(key: "EVREVEL-CSYJEL-EXTRA", tipsTable: "static_hover_tips"),

        new IntVar("DirectDamageMultiplier", _directDamageMultiplier),
        
        ModCardVars.Computed(
            key: "TotalDamagePreview",
            baseValue: 0m,
            valueFunc: (card, target) =>
            {
                // The preview is 0 without both a card and a target, or when the target has no
                // Mlmd stacks, which matches OnPlay's early returns.
                if (card == null || target == null)
                    return 0m;
                
                int currentStacks = target.GetPowerAmount<Mlmd>();
                if (currentStacks <= 0)
                    return 0m;
                
                // The multiplier falls back to 100 if the var is missing; otherwise its decimal
                // value is truncated to int.
                int multiplier = 100;
                if (card.DynamicVars.TryGetValue("DirectDamageMultiplier", out var varMult))
                    multiplier = (int)varMult.BaseValue;
                
                // Integer division drops any fraction; 3 stacks give 3 at a multiplier of 100 and
                // 6 at 200.
                int directDamage = currentStacks * multiplier / 100;
                int numbnessDamage = 0;
                int tempStacks = currentStacks;
                // The simulation works on CurrentHp alone after the direct hit; block is not part
                // of this arithmetic.
                decimal currentHp = target.CurrentHp - directDamage; // 扣除直接伤害后的HP
                
                // Example with 8 stacks, 100 HP and a multiplier of 100: the direct hit of 8
                // leaves 92. The rounds then deal 4, 3, 3, 2, 2, 1 and 1 as the stacks go 8, 6, 5,
                // 4, 3, 2, 1, so the preview shows 24.
                while (tempStacks > 0 && currentHp > 0)
                {
                    // 计算麻木伤害（当前HP × 当前层数）/ 200
                    decimal damage = (currentHp * tempStacks) / 200;
                    
                    // 使用 Math.Ceiling 向上取整
                    damage = Math.Ceiling(damage);
                    // Rounding up plus this floor of 1 means every round counts at least 1, the
                    // same rule TriggerNumbnessDamage uses.
                    if (damage < 1) damage = 1;
                    
                    int damageAmount = (int)damage;
                    numbnessDamage += damageAmount;
                    
                    // 扣除当前HP（用于下一层的计算）
                    currentHp -= damageAmount;
                    
                    // 检查是否已经死亡
                    if (currentHp <= 0)
                    {
                        // The loop stops once the simulated HP reaches 0; the last round's full
                        // amount, overkill included, has already been added to the total.
                        break;
                    }
                    
                    // 每次循环后层数减少四分之一（向下取整，至少1层）
                    int reduceAmount = Math.Max(1, (int)(tempStacks * 0.25m));
                    tempStacks -= reduceAmount;
                    
                    if (tempStacks < 0) tempStacks = 0;
                }
                
                // The total is the direct hit plus all the simulated rounds.
                return (decimal)(directDamage + numbnessDamage);
            })  
    ];
    
    public override CardAssetProfile AssetProfile => new(
    	portraitPath: "res://EVREVEL/ui/cards/csyjel.png",
    	framePath: GetFramePathByType()
    );
    
    /// <summary>
    /// type is a constant Attack, so this always returns the attack frame.
    /// </summary>
    private string GetFramePathByType() => type switch
    {
        CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
        CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
        CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
        _ => "res://EVREVEL/ui/cardframe.png"
    };

    // ⭐新增：施法音效
    private void PlayCastSound()
    {
        // When the load returns null, the method creates no player and no sound plays.
        var sound = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mlhyyx.mp3");
        if (sound != null)
        {
            var player = new AudioStreamPlayer();
            player.Stream = sound;
            player.Finished += () => player.QueueFree();
            NCombatRoom.Instance?.AddChildSafely(player);
            player.Play();
        }
    }
    
    // ⭐新增：播放着火特效
    private void PlayFireEffect(Creature target)
    {
        // The fire sound and the 1.5x black ground fire only happen when the effect was created.
        var fireVfx = NGroundFireVfx.Create(target, VfxColor.Black);
        if (fireVfx != null)
        {
            SfxCmd.Play("event:/sfx/characters/attack_fire");
            fireVfx.Scale = Vector2.One * 1.5f;
            NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(fireVfx);
        }
    }
    
    protected override bool IsPlayable => base.IsPlayable;
    
    // ⭐ 新增：麻木伤害方法
    private async Task<int> TriggerNumbnessDamage(PlayerChoiceContext choiceContext, Creature target, int currentStacks)
    {
        // The method returns 0 without playing the effect or dealing damage when there are no
        // stacks or the target is already dead.
        if (currentStacks <= 0) return 0;
        if (target.IsDead) return 0;
        
        // 播放着火特效
        PlayFireEffect(target);
        
        // 麻木伤害公式：(敌人当前 HP × 当前层数) ÷ 200
        decimal health = (decimal)target.CurrentHp;
        // This uses the target's live HP at call time, so each round shrinks as the target loses
        // HP: 92 HP with 8 stacks gives 3.68, rounded up to 4.
        decimal damage = (health * currentStacks) / 200;
        
        // 使用 Math.Ceiling 向上取整
        damage = Math.Ceiling(damage);
        // Low HP or few stacks still produce at least 1 damage.
        if (damage < 1) damage = 1;
        
        int damageAmount = (int)damage;
        
        // 触发伤害
        await CreatureCmd.Damage(choiceContext, target, damageAmount, DamageProps.card, Owner.Creature, this);
        
        // The value returned is the amount passed to Damage, not the HP the target actually lost.
        return damageAmount;
    }
    
    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // Without a target the card does nothing, not even its animation.
        if (cardPlay.Target == null)
        {
            return; 
        }
        
        var target = cardPlay.Target; 
        
        await CreatureCmd.TriggerAnim(
            Owner.Creature, 
            "cast", 
            Owner.Character.CastAnimDelay);
            
        PlayCastSound();
        
        // Stacks are read after the animation and sound, so a target with no Mlmd still shows the
        // cast but takes no damage.
        int currentStacks = target.GetPowerAmount<Mlmd>();
        if (currentStacks <= 0)
        {
            return; 
        }
        // 主目标最初的生命值（用于神经块延伸计算）
        int mainTargetInitialHp = target.CurrentHp;
        
        // HP is recorded before this hit so the splash below counts every point the main target
        // lost during the play. The direct hit uses the field multiplier: 8 stacks give 8 damage,
        // or 16 after upgrade.
        int directDamage = currentStacks * _directDamageMultiplier / 100;
        await CreatureCmd.Damage(choiceContext, target, directDamage, DamageProps.card, Owner.Creature, this);
        
        int remainingStacks = currentStacks;
        // Each round deals damage from the remaining count, then removes the same reduction from
        // the target's Mlmd power. Each reduction is at most the remaining count, so a full run
        // removes exactly the starting stacks, while a kill ends the loop with the rest still on
        // the target.
        while (remainingStacks > 0 && target.IsAlive)
        {
            await TriggerNumbnessDamage(choiceContext, target, remainingStacks);
            
            // This is the same quarter-rounded-down, minimum-1 reduction the preview uses.
            int reduceAmountLoop = Math.Max(1, (int)(remainingStacks * 0.25m));
            await PowerCmd.Apply<Mlmd>(choiceContext, target, -reduceAmountLoop, Owner.Creature, this);
            
            remainingStacks -= reduceAmountLoop;
            if (remainingStacks < 0) remainingStacks = 0;
        }
        
        // 神经块延伸被动
        if (Owner.Creature.HasPower<Mlmllbnl>())
        {
            // 计算总造成的伤害 = 主目标初始HP - 主目标当前HP
            // 因为伤害会先扣护盾再扣HP，所以用HP差值更准确
            int mainTargetCurrentHp = target.IsAlive ? target.CurrentHp : 0;
            // A dead target counts as 0 HP, so the loss is capped at its starting HP: a 30 HP
            // target that dies gives 30. HP absorbed by block does not count.
            int totalDamageDealt = mainTargetInitialHp - mainTargetCurrentHp;
            // Integer halving rounds down: 30 gives 15 and 25 gives 12, and a loss of 1 gives no
            // splash.
            int splashDamage = totalDamageDealt / 2;
            
            if (splashDamage > 0)
            {
                // Only other living hittable enemies are hit, never the main target; a null
                // CombatState leaves the list null and skips the splash.
                var otherEnemies = CombatState?.HittableEnemies
                    .Where(e => e != target && e.IsAlive)
                    .ToList();
                
                if (otherEnemies != null && otherEnemies.Count > 0)
                {
                    // Each enemy gets its own fire effect and the same splash amount, one after
                    // another.
                    foreach (var enemy in otherEnemies)
                    {
                        PlayFireEffect(enemy);
                        // 伤害会先扣护盾再扣HP
                        await CreatureCmd.Damage(choiceContext, enemy, splashDamage, DamageProps.card, Owner.Creature, this);
                    }
                }
            }
        }
        
    }

    
    protected override void OnUpgrade()
    {
        // On upgrade the multiplier goes from 100 to 200, and writing it into DynamicVars keeps
        // the preview in step with the field OnPlay uses.
        _directDamageMultiplier += 100;
        DynamicVars["DirectDamageMultiplier"].BaseValue = _directDamageMultiplier;
        
    }
}
