/*
 * Defines a three-cost attack card that hits every hittable enemy for a percentage of its owner's
 * HP. The percentage comes from the DamagePercent variable and is applied to MaxHp when the owner
 * has the Mlmllbnl power, otherwise to CurrentHp, with the result floored. The computed
 * DamagePreview variable repeats the same formula so the displayed number matches what OnPlay
 * deals. Upgrading raises the percentage by 25, keeping the field and the variable in step.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Commands.Builders;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.ValueProps;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using MegaCrit.Sts2.Core.Saves.Runs;
using Godot;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Pools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mltsyd : ModCardTemplate
{
    [SavedProperty] public int SavedMaxUpgradeLevel
    {
        get => _maxUpgradeLevel;
        set => _maxUpgradeLevel = value;
    }

    public override int MaxUpgradeLevel => _maxUpgradeLevel;
    
    public void SetMaxUpgradeLevel(int value)
    {
        _maxUpgradeLevel = value;
    }
    
    private int _maxUpgradeLevel = 1;
    /// <summary>
    /// Starts at BaseDamagePercent (75) and is the source CanonicalVars uses to seed the
    /// DamagePercent variable.
    /// </summary>
    private int _damagePercent = BaseDamagePercent;
    
    private const int energyCost = 3;
    private const CardType type = CardType.Attack;
    private const CardRarity rarity = CardRarity.Rare;
    private const TargetType targetType = TargetType.AllEnemies;
    private const bool shouldShowInCardLibrary = true;
    
    private const int BaseDamagePercent = 75;

    /// <summary>
    /// 摸体式递归卡牌
    /// </summary>
    public Mltsyd() : base(
        energyCost,
        type,
        rarity,
        targetType,
        shouldShowInCardLibrary)
    {
    }

    /// <summary>
    /// DamagePercent is built from _damagePercent at the time the variables are read, while
    /// OnUpgrade also writes the new value directly into the variable's BaseValue.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new IntVar("DamagePercent", _damagePercent),
        new DynamicVar("EVREVEL-MLTSYD-MANA-REWARD", 0m).WithSharedTooltip("EVREVEL-MLTSYD-EXTRA"),
        ModCardVars.Computed("DamagePreview", 0m, (card, target) =>
        {
            // The preview shows 0 when there is no card or no owner creature, instead of failing.
            if (card == null) return 0m;
    
            var owner = card.Owner?.Creature;
            if (owner == null) return 0m;
    
            var hasMlmllbnl = owner.HasPower<Mlmllbnl>();
            var damagePercent = (int)card.DynamicVars["DamagePercent"].BaseValue;
            
            // Integer percent turned into a decimal fraction, for example 75 becomes 0.75.
            var percent = (decimal)damagePercent / 100m;
            if (hasMlmllbnl)
            {
                var previewDamage = (int)Math.Floor(owner.MaxHp * percent);
                return previewDamage;
            }
            else
            {
                // Example: with CurrentHp 41 at 75 percent, 30.75 floors to 30; with Mlmllbnl and
                // MaxHp 80, the preview is 60.
                var previewDamage = (int)Math.Floor(owner.CurrentHp * percent);
                return previewDamage;
            }
        })
    ];

    public override IEnumerable<CardKeyword> CanonicalKeywords =>
    [
        MyKeywords.Yqtx
    ];

    protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
    [
        HoverTipFactory.FromPower<Mlmllbnl>()
    ];

    public override CardAssetProfile AssetProfile =>
        new(
            PortraitPath: "res://EVREVEL/ui/cards/mltsyd.png",
            PoolFramePath: GetFramePathByType()
        );

    private string GetFramePathByType() => type switch
    {
        CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
        _ => "res://EVREVEL/ui/kakuang/attack.png"
    };
    
    private void PlaySound()
    {
        var audioStream = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mltsyd.mp3");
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
        // Without a combat state, nothing happens at all: no animation, no damage and no sound.
        if (CombatState is null) return;

        var owner = Owner.Creature;
        // Read from the variable rather than the field, the same value the preview reads, so the
        // displayed and dealt damage stay aligned.
        var damagePercent = (int)DynamicVars["DamagePercent"].BaseValue;
        var percent = (decimal)damagePercent / 100m;

        var hasMlmllbnl = owner.HasPower<Mlmllbnl>();
        int baseDamage;

        if (hasMlmllbnl)
        {
            baseDamage = (int)Math.Floor(owner.MaxHp * percent);
        }
        else
        {
            // Since this uses CurrentHp, the damage shrinks as the owner loses health, and 0 HP
            // gives 0 damage.
            baseDamage = (int)Math.Floor(owner.CurrentHp * percent);
        }

        await CreatureCmd.TriggerAnim(owner, EvrevelCharacter.ResolveAnim(Owner, "yqact"), Owner.Character.CastAnimDelay);

        
        var color = new Color("ff69b4");
        var vfx = NSmokyVignetteVfx.Create(color, color);
        if (vfx != null)
        {
            NRun.Instance?.GlobalUi.AddChildSafely(vfx);
        }

        // Copied into a list first, so the loop walks a fixed set of enemies even if hits change
        // the combat's enemy collection.
        var enemies = CombatState.HittableEnemies.ToList();
        foreach (var enemy in enemies)
        {
            // One attack per enemy, each awaited in turn; every enemy receives the same
            // precomputed baseDamage.
            await DamageCmd.Attack(baseDamage)
                .FromCard(this, cardPlay)
                .Targeting(enemy)
                .Unpowered()
                .WithHitFx("vfx/vfx_heavy_blunt", hitSoundPath: "heavy_attack.mp3")
                .Execute(choiceContext);
        }

        // The sound plays only after every enemy has been hit.
        this.PlaySound();
    }

    protected override void OnUpgrade()
    {
        // Each upgrade adds 25, so one upgrade makes 100 percent, which equals the owner's full
        // CurrentHp or MaxHp.
        _damagePercent += 25;
        DynamicVars["DamagePercent"].BaseValue = _damagePercent;
    }
}
