/*
 * Defines a two-energy basic Attack that hits every hittable enemy and stuns each survivor whose
 * health falls below a fraction of its maximum. Like the other mana cards, it sets a mana cost of
 * 4 that the ManaCost variable lowers by the owner's Mlxhtz stacks. OnPlay reads damage and
 * threshold from the dynamic vars once, plays the cast animation, sound and screen effects, then
 * attacks enemies one at a time, checking each target's health right after its hit. OnUpgrade
 * raises damage from 15 to 20 and the threshold from 0.5 to 0.75.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.LocalizationOutput;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.DynamicVars;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Timeline;
using Godot;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Combat.SecondaryResources;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using MegaCrit.Sts2.Core.Saves.Runs;


namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
[RequireEpoch(typeof(EVREVELAct1Epoch))]
public class Mldcjb : ModCardTemplate
{
    private int _maxUpgradeLevel = 1;

    /// <summary>
    /// Mirrors the Damage var's base value. OnUpgrade bumps both, while OnPlay reads only the var.
    /// </summary>
    private int _baseDamage = 15;

        [SavedProperty]
    public int SavedMaxUpgradeLevel
    {
        get => _maxUpgradeLevel;
        set => _maxUpgradeLevel = value;
    }

    public override int MaxUpgradeLevel => _maxUpgradeLevel;
    public void SetMaxUpgradeLevel(int value) => _maxUpgradeLevel = value;

    protected override IEnumerable<DynamicVar> CanonicalVars =>
        [
            ModCardVars.Computed(
                "ManaCost",
                BaseManaCost,
                static (card, _) =>
                {
                    var mlxhtzAmount = card?.Owner?.Creature?.GetPowerAmount<Mlxhtz>() ?? 0;
                    // Same reduction as the other mana cards: 3 Mlxhtz stacks give 4 - 3 = 1, and
                    // 4 or more give 0.
                    return mlxhtzAmount <= 0 ? BaseManaCost : Math.Max(0, BaseManaCost - mlxhtzAmount);
                }),
            new DamageVar(_baseDamage, DamageProps.card),
            new BsjsVar(BaseStunThreshold)   // 击晕阈值初始50%
        ];

    public override IEnumerable<CardKeyword> CanonicalKeywords =>
        [
          MyKeywords.Mltx
        ];

    private int GetActualDamage()
{
    // Truncates the decimal base value to int; at 15 or 20 nothing is lost.
    return (int)DynamicVars.Damage.BaseValue;
}

private decimal GetStunThreshold()
{
    // Reads the threshold by key, so this string has to match the name under which BsjsVar is
    // stored.
    return DynamicVars["EVREVEL-Bsjs"].BaseValue;
}

    public override CardAssetProfile AssetProfile => new(
        PortraitPath: "res://EVREVEL/ui/cards/mldcjb.png",
        FramePath: this.GetFramePathByType());
    private string GetFramePathByType() => type switch
    {
        CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
        CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
        CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
        _ => "res://EVREVEL/ui/kakuang/common.png"
    };

    public Mldcjb() : base(
        energyCost,
        type,
        rarity,
        targetType,
        shouldShowInCardLibrary)
    {
        this.SecondaryCosts().Set(ManaConstants.FullId, BaseManaCost);
    }

    private const int energyCost = 2;
    private const CardType type = CardType.Attack;
    private const CardRarity rarity = CardRarity.Basic;
    private const TargetType targetType = TargetType.AllEnemies;
    private const bool shouldShowInCardLibrary = true;
    private const int BaseManaCost = 4;

    private const decimal BaseStunThreshold = 0.5m;   // 击晕阈值 50%
    private const decimal UpgradedStunThreshold = 0.75m;
    
    private void PlayCastSound()
    {
        var sfx = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mldcjb.mp3");
        if (sfx == null) return;
        var player = new AudioStreamPlayer();
        player.Stream = sfx;
        player.Finished += () => player.QueueFree();
        NCombatRoom.Instance?.AddChildSafely(player);
        player.Play();
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        int damage = GetActualDamage();
        await CreatureCmd.TriggerAnim(Owner.Creature, "cast", Owner.Character.CastAnimDelay);
        PlayCastSound();

        // The same gold color tints the horizontal-lines effect and the vignette below; the
        // duration applies only to the lines.
        Color color = new Color("FFCC44");
        double duration = 1.2;
        NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(NHorizontalLinesVfx.Create(color, duration));

        SfxCmd.Play("event:/sfx/characters/ironclad/ironclad_whirlwind");
        NRun.Instance?.GlobalUi.AddChildSafely(NSmokyVignetteVfx.Create(color, color));

        // 获取击晕阈值（当前实际值）
        decimal stunThreshold = GetStunThreshold();

        if (CombatState != null)
        {
            // Copies the enemy list before looping, since attacks inside the loop can kill targets
            // and the live collection may change.
            List<Creature> enemies = CombatState.HittableEnemies.ToList();
            foreach (Creature target in enemies)
            {
                int maxHp = target.MaxHp;
                int currentHp = target.CurrentHp;
                // Divides in decimal; integer division would give 0 for every target below full
                // health.
                bool wasBelowThreshold = currentHp / (decimal)maxHp < stunThreshold;

                VfxCmd.PlayOnCreature(target, "vfx/vfx_attack_lightning");
                await DamageCmd.Attack(damage)
                    .FromCard(this, cardPlay)
                    .Targeting(target)
                    .WithHitFx("vfx/vfx_hyperbeam_impact")
                    .Execute(choiceContext);

                // Dead targets skip the stun check.
                if (!target.IsAlive) continue;

                decimal hpPercent = target.CurrentHp / (decimal)maxHp;
                // Example: 100 max HP and 60 current, and the full 15 damage lands, leaving 45. 45
                // / 100 = 0.45 is under 0.5, so the target is stunned. After upgrade, a target
                // left at 70 (0.70 < 0.75) also qualifies.
                bool inStunRange = hpPercent < stunThreshold;

                if (inStunRange)
                {
                    SfxCmd.Play("event:/sfx/characters/defect/defect_lightning_evoke");
                    var tempVignette = NSmokyVignetteVfx.Create(new Color("FFCC44"), new Color("FFCC44"));
                    if (tempVignette != null)
                        NRun.Instance?.GlobalUi.AddChildSafely(tempVignette);
                    // Each stun is awaited before the next enemy is attacked, so effects resolve
                    // in list order.
                    await CreatureCmd.Stun(target);
                    tempVignette = null;
                }
                else
                {
                    if (wasBelowThreshold)
                        SfxCmd.Play("event:/sfx/characters/defect/defect_lightning_channel");
                    else
                        SfxCmd.Play("event:/sfx/characters/defect/defect_lightning_channel");
                }
            }
        }
    }

    protected override void OnUpgrade()
    {
        // 裸伤：基础 15 → 20
        _baseDamage += 5;
        DynamicVars.Damage.BaseValue = _baseDamage;

        // 击晕阈值：50% → 75%
        DynamicVars["EVREVEL-Bsjs"].UpgradeValueBy(
    UpgradedStunThreshold - BaseStunThreshold
);
    }
}
