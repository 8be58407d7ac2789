/*
 * Defines a zero-cost, exhausting skill card that turns the owner's missing health into Mana,
 * counting each full ten percent lost. OnPlay plays an animation and a sound, works out the count
 * from current and maximum HP, and grants the whole amount in one call. If health was at or below
 * 30 percent, it also heals by that same amount. A computed TotalManaGain variable repeats the
 * same arithmetic for display. Upgrading raises the per-tenth rate in _manaPerTenPercent and
 * copies it into the Mlxh variable.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Saves.Runs;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using EVREVEL.Scripts.DynamicVars;
using EVREVEL.Scripts.Pools;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mlsmgt : ModCardTemplate
{
    private const int energyCost = 0;
    private const CardType type = CardType.Skill;
    private const CardRarity rarity = CardRarity.Uncommon;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = true;
    private int _maxUpgradeLevel = 1;
    
    // 基础值：每10%血量损失获得的Mana
    private const int BaseManaPerTenPercent = 1;
    /// <summary>
    /// This per-tenth rate is read by both the OnPlay calculation and the TotalManaGain lambda; it
    /// starts at 1 and OnUpgrade increments it.
    /// </summary>
    private int _manaPerTenPercent = BaseManaPerTenPercent;
    
    // 治疗阈值
    private static readonly decimal HealThreshold = 0.3m;

    [SavedProperty] public int SavedMaxUpgradeLevel { get => _maxUpgradeLevel; set => _maxUpgradeLevel = value; }
    public override int MaxUpgradeLevel => _maxUpgradeLevel;
    public void SetMaxUpgradeLevel(int value) => _maxUpgradeLevel = value;

    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new DynamicVar("EVREVEL-MLSMGT-MANA-REWARD", 0)
            .WithSharedTooltip("EVREVEL-MLSMGT-EXTRA", "static_hover_tips"),
        new MlxhVar(_manaPerTenPercent),
        
        // 添加一个动态变量来显示总共将获得的Mana
        ModCardVars.Computed(
            "TotalManaGain",
            0,
            (card, target) =>
            {
                // With no card or owner, the preview shows 0 instead of reading HP through a null.
                if (card == null || card.Owner == null) return 0;
                
                // 计算当前可以触发的 10% 次数
                int manaPerTenPercent = _manaPerTenPercent;
                decimal healthPercent = (decimal)card.Owner.Creature.CurrentHp / card.Owner.Creature.MaxHp;
                // Truncating to a whole percent and then dividing by 10 counts only complete
                // tenths. For example, 45 of 80 HP is 0.5625, which gives 56 percent, 44 lost and
                // 4 tenths, so 4 Mana at rate 1 or 8 at rate 2.
                int lostPercent = 100 - (int)(healthPercent * 100);
                int lostTenths = lostPercent / 10;
                int totalManaGain = lostTenths * manaPerTenPercent;

                return totalManaGain;
            }
        )
    ];

    public override IEnumerable<CardKeyword> CanonicalKeywords => [CardKeyword.Exhaust];

    public override CardAssetProfile AssetProfile => new(
        PortraitPath: "res://EVREVEL/ui/cards/mlsmgt.png",
        PackedPortraitPath: null,
        FramePath: GetFramePathByType()
    );

    private string GetFramePathByType()
    {
        return type switch
        {
            CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
            _ => "res://EVREVEL/ui/kakuang/skill.png"
        };
    }

    public Mlsmgt() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
    {
    }

    private void PlayCastSound()
    {
        var audioStream = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mlheal.mp3");
        if (audioStream != null)
        {
            var player = new AudioStreamPlayer();
            player.Stream = audioStream;
            player.Finished += () => player.QueueFree();
            NCombatRoom.Instance?.AddChildSafely(player);
            player.Play();
        }
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        await CreatureCmd.TriggerAnim(Owner.Creature, "jsbuff", Owner.Character.CastAnimDelay);
        PlayCastSound();
        
        // 计算当前可以触发的 10% 次数
        int manaPerTenPercent = _manaPerTenPercent;
        decimal healthPercent = (decimal)Owner.Creature.CurrentHp / Owner.Creature.MaxHp;
        int lostPercent = 100 - (int)(healthPercent * 100); // 已损失的血量百分比
        int lostTenths = lostPercent / 10; // 已损失的 10% 次数
        int totalManaGain = lostTenths * manaPerTenPercent;

        // At full health the loss is 0 tenths, so neither Mana nor healing happens; a loss under
        // ten percent also gives nothing.
        if (totalManaGain > 0)
        {
            // 单次获得总 Mana
            await ManaConstants.GainMana(Owner, totalManaGain, null);
            
            // 检查是否满足治疗条件（使用原始血量比例判断）
            if (healthPercent <= HealThreshold) // 满足30%以下血量时治疗
            {
                // The threshold test uses the health fraction computed before the Mana gain. So 20
                // of 80 HP (0.25) has lost 75 percent, which grants 7 Mana and heals 7 HP, while
                // 25 of 80 (0.3125) grants 6 Mana and no healing.
                await CreatureCmd.Heal(Owner.Creature, totalManaGain, true);
            }
        }
    }

    protected override void OnUpgrade()
    {
        _manaPerTenPercent++;
        // Writes the new rate into the Mlxh variable so the card text matches the rate OnPlay
        // uses; a first upgrade takes the rate from 1 to 2.
        DynamicVars["EVREVEL-Mlxh"].BaseValue = _manaPerTenPercent;
    }
}
