/*
 * A one-energy single-target attack that doubles Mllxnl on the enemy it hits. It throws a red shiv
 * and deals the damage variable: 9, or 13 when upgraded. If the target survives and already had
 * Mllxnl before the hit, it also plays red smoke and splash effects. It then applies that earlier
 * count again.
 */
using MegaCrit.Sts2.Core.Commands;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands.Builders;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Logging;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Characters;
using MegaCrit.Sts2.Core.Models.Orbs;
using MegaCrit.Sts2.Core.Nodes;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Nodes.Vfx.Backgrounds;
using MegaCrit.Sts2.Core.Nodes.Cards;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx.Backgrounds;
using MegaCrit.Sts2.Core.Random;
using MegaCrit.Sts2.Core.Saves.Runs;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Cards;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Keywords;
using Godot;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mlwxz : ModCardTemplate
{
    private const int energyCost = 1;
    private const CardType type = CardType.Attack;
    private const CardRarity rarity = CardRarity.Uncommon;
    private const TargetType targetType = TargetType.AnyEnemy;
    private const bool shouldShowInCardLibrary = true;
    private int _maxUpgradeLevel = 1;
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
    /// This is only the starting value of the DamageVar; upgrades change the variable, not this
    /// constant.
    /// </summary>
    private const int BaseDamage = 9;

    public override IEnumerable<CardKeyword> CanonicalKeywords =>
    [
        MyKeywords.Mlfl
    ];

    /// <summary>
    /// The play can add Mllxnl, so the card shows that power's tooltip.
    /// </summary>
    protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
    [
            HoverTipFactory.FromPower<Mllxnl>()
    ];

    protected override IEnumerable<DynamicVar> CanonicalVars =>
        [
            new DamageVar(BaseDamage, ValueProp.Move)
        ];

    public override CardAssetProfile AssetProfile => new
        (PortraitPath: "res://EVREVEL/ui/cards/mlwxz.png", FramePath: GetFramePathByType()
        );

    // 根据卡牌类型设置边框图片
    private string GetFramePathByType()
    {
        return type switch
        {
            CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
            CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
            CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
            _ => "res://EVREVEL/ui/kakuang/attack.png",
        };
    }

    public Mlwxz() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
    {
    }

    #region 音效

    private void PlayAttackSound()
    {
        var attackSound = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mlwxz.mp3");
        if (attackSound != null)
        {
            var player = new AudioStreamPlayer
            {
                Stream = attackSound
            };
            // The player frees itself when playback ends.
            player.Finished += () => player.QueueFree();
            NCombatRoom.Instance?.AddChildSafely(player);
            player.Play();
        }
    }

    #endregion

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // The card needs one chosen enemy, so a play without a target throws instead of doing
        // nothing.
        ArgumentNullException.ThrowIfNull(cardPlay.Target, nameof(cardPlay.Target));

        // ✅ 播放卡牌音效
        PlayAttackSound();

        // 获取目标当前Mllx层数（仅读取旧值，不触发移除）
        int mllxBefore = cardPlay.Target.GetPowerAmount<Mllxnl>();

        // ==============================
        // 第一层：红色飞刀（复用 ShivCards 用法）
        // ==============================
        var shivVfx = NShivThrowVfx.Create(this.Owner.Creature, cardPlay.Target, new Color("ff4444"));
        NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(shivVfx);
        // Damage comes from the variable's base value, which OnUpgrade raises by 4.
        await DamageCmd.Attack(DynamicVars.Damage.BaseValue)
            .FromCard(this, cardPlay)
            .Targeting(cardPlay.Target)
            .WithHitFx("vfx/vfx_attack_slash", "ff8844")
            .Execute(choiceContext);

        // ==============================
        // 第二层：红色烟幕（单体全屏特效）
        // ==============================
        if (cardPlay.Target.IsAlive && mllxBefore > 0)
        {
            // This branch adds exactly the count read before the hit, so 3 stacks become 6 and
            // repeated plays keep doubling. A target with 0 stacks gains none. The vignette goes
            // on the global UI layer.
            var smokyVfx = NSmokyVignetteVfx.Create(new Color("ff4444"), new Color("ff4444"));
            if (smokyVfx != null) NRun.Instance?.GlobalUi.AddChildSafely(smokyVfx);

            // The splash needs the target's scene node for its spawn position. It is skipped when
            // that node is missing, while the vignette still plays.
            var creatureNode = NCombatRoom.Instance?.GetCreatureNode(cardPlay.Target);
            if (creatureNode != null)
            {
                var splash = NSplashVfx.Create(creatureNode.VfxSpawnPosition, new Color("ff4444"));
                NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(splash);
            }

            // ✅ 无限层数：不移除旧 Mllx，直接叠加新 Mllx
            await PowerCmd.Apply<Mllxnl>(choiceContext,
                target: cardPlay.Target,
                amount: mllxBefore,
                applier: Owner.Creature,
                cardSource: this);
        }
    }


    protected override void OnUpgrade()
    {
        // OnPlay reads this variable directly, so raising it from 9 to 13 needs no other change.
        DynamicVars.Damage.UpgradeValueBy(4);
    }
}
