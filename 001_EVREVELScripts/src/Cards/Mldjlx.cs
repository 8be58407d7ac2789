/*
 * Defines a one-energy uncommon Attack card that hits one opponent for 7 damage and then applies
 * Mllxnl to that target. The Mllxnl amount comes from BsjsVar and is 3 by default; an upgrade
 * raises these to 10 damage and 5. Enqueuing the play triggers the owner's "attack" animation.
 * OnPlay then plays a sound, launches a red thrown-blade effect toward the target, deals the
 * damage and applies the power, in that order.
 */
using System;
using System.Threading.Tasks;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.Hooks;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Cards;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Saves.Runs;
using EVREVEL.Scripts.DynamicVars;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using System.Collections.Generic;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.Powers;
using Godot;
using MegaCrit.Sts2.Core.Nodes.Vfx;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mldjlx() : ModCardTemplate(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
{
    private const int energyCost = 1;
    private const CardType type = CardType.Attack;
    private const CardRarity rarity = CardRarity.Uncommon;
    private const TargetType targetType = TargetType.AnyOpponent;

    private const bool shouldShowInCardLibrary = true;

    /// <summary>
    /// Upgrade cap shared by the saved property and SetMaxUpgradeLevel; it starts at 1.
    /// </summary>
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
    /// The BsjsVar is looked up below by the key "EVREVEL-Bsjs", so that key must match the name this
    /// var registers under.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new DamageVar(7m, DamageProps.card),
        new BsjsVar(3m)
    ];

    public override IEnumerable<CardKeyword> CanonicalKeywords =>
    [
        MyKeywords.Mlfl
    ];

    public override CardAssetProfile AssetProfile => new(
        "res://EVREVEL/ui/cards/mldjlx.png",
        null,
        GetFramePathByType(),
        null,
        null
    );

    /// <summary>
    /// 通过 CardType 获取对应的卡框路径
    /// </summary>
    private string GetFramePathByType()
    {
        // type is the constant Attack, so both arms give attack.png.
        return type switch
        {
            CardType.Attack        => "res://EVREVEL/ui/kakuang/attack.png",
            _  => "res://EVREVEL/ui/kakuang/attack.png"
        };
    }

    protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
    [
        HoverTipFactory.FromPower<Mllxnl>()
    ];

    // 播放攻击音效
    private void PlayAttackSound()
    {
        // Loads the sound on every call. If the resource is missing, the method returns without
        // audio.
        var sound = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mldjlx.mp3");
        if (sound == null) return;

        var player = new AudioStreamPlayer
        {
            Stream = sound
        };
        // Frees the player node once playback finishes.
        player.Finished += () => player.QueueFree();
        NCombatRoom.Instance?.AddChildSafely(player);
        player.Play();
    }

    public override async Task OnEnqueuePlayVfx(Creature? target)
    {
        await CreatureCmd.TriggerAnim(Owner.Creature, "attack", Owner.Character.CastAnimDelay);
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // A targeted play is required; without a target this throws before any sound, effect or
        // damage.
        ArgumentNullException.ThrowIfNull(cardPlay.Target, nameof(cardPlay.Target));

        // 获取伤害值和buff值
        var damage = (int)DynamicVars.Damage.BaseValue;
        // Both var values are cast to int, which drops any fraction. The defaults give damage 7
        // and amount 3, and one upgrade gives 10 and 5.
        var debuffAmount = (int)DynamicVars["EVREVEL-Bsjs"].BaseValue;

        // 播放攻击音效
        PlayAttackSound();

        // 创建飞镖投射物动画
        var throwVfx = NShivThrowVfx.Create(Owner.Creature, cardPlay.Target, new Godot.Color("ff4444"));
        // The effect is added only when Create returned a node and a combat room exists. Otherwise
        // the attack proceeds without it.
        if (throwVfx != null)
            NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(throwVfx);

        // The hit effect gets the same red tint as the projectile.
        await DamageCmd.Attack(damage)
            .FromCard(this, cardPlay)
            .Targeting(cardPlay.Target)
            .WithHitFx("vfx/vfx_attack_slash", "ff4444")
            .Execute(choiceContext);
        // The power is applied to the same target, and only after the attack command has finished.
        await PowerCmd.Apply<Mllxnl>(choiceContext, cardPlay.Target, debuffAmount, Owner.Creature, this);
    }

    protected override void OnUpgrade()
    {
        // Each upgrade adds 3 damage and 2 to the Mllxnl amount.
        DynamicVars.Damage.UpgradeValueBy(3m);
        DynamicVars["EVREVEL-Bsjs"].UpgradeValueBy(2m);
    }
}
