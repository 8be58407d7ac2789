/*
 * A three-energy Rare Skill that drains a targeted enemy. It removes HP from the target and heals
 * the owner. The drain starts at 10, gains 10% per layer of Mlmd on the target, and is doubled if
 * the owner has Mlmllbnl. The "DrainAmount" computed variable repeats this formula for the card
 * text, and OnPlay repeats it for the effect. When played, OnPlay triggers the cast animation,
 * plays a sound and spawns red VFX. It then consumes all Mlmd on the target, lowers the target's
 * HP by setting it directly, and heals the owner. Upgrading only lowers the energy cost.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Nodes;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Nodes.Vfx.Backgrounds;
using MegaCrit.Sts2.Core.Saves.Runs;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mlxqjh : ModCardTemplate
{
    private const int energyCost = 3;
    private const CardType type = CardType.Skill;
    private const CardRarity rarity = CardRarity.Rare;
    private const TargetType targetType = TargetType.AnyEnemy;
    private const bool shouldShowInCardLibrary = true;
    private const int BaseDrainAmount = 10;
    /// <summary>
    /// This is a float multiplier. The bonus is (int)(10 × layers × 0.1f), which truncates toward
    /// zero.
    /// </summary>
    private const float NumbnessBonusPerLayer = 0.1f;

    private int _maxUpgradeLevel = 1;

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
        new DynamicVar("EVREVEL-MLXQJH-MANA-REWARD", 0m).WithSharedTooltip("EVREVEL-MLXQJH-EXTRA", "static_hover_tips"),
        ModCardVars.Computed(
            "DrainAmount",
            BaseDrainAmount,
            (card, target) =>
            {
                // Any missing piece (card, target or owner) makes the text show the unmodified
                // base of 10.
                if (card == null) return BaseDrainAmount;
                if (target == null) return BaseDrainAmount;
                Creature? owner = card.Owner?.Creature;
                if (owner == null) return BaseDrainAmount;
                int drainAmount = BaseDrainAmount;
                Mlmd? numbnessPower = target.GetPower<Mlmd>();
                if (numbnessPower != null)
                {
                    int numbnessLayers = numbnessPower.Amount;
                    // For example, 4 Mlmd layers give 10 + (int)(40 × 0.1f) = 14, and Mlmllbnl
                    // doubles that to 28. The bonus is computed from the base 10 before doubling.
                    drainAmount += (int)(drainAmount * numbnessLayers * NumbnessBonusPerLayer);
                }
                if (owner.HasPower<Mlmllbnl>())
                {
                    drainAmount *= 2;
                }
                return drainAmount;
            }
        )
    ];
    public override IEnumerable<CardKeyword> CanonicalKeywords => [MyKeywords.Yqtx];

    protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
        [
            HoverTipFactory.FromPower<Mlmd>(),
            HoverTipFactory.FromPower<Mlmllbnl>()
        ];
    public override CardAssetProfile AssetProfile => new CardAssetProfile(
         PortraitPath: "res://EVREVEL/ui/cards/mlxqjh.png",
         FramePath: GetFramePathByType()
     );

    // 根据卡牌类型返回对应的边框场景路径
    private string GetFramePathByType()
    {
        return type switch
        {
            CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
            CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
            CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
            CardType.Status => "res://EVREVEL/ui/kakuang/status.png",
            CardType.Quest => "res://EVREVEL/ui/kakuang/skill.png",
            _ => "res://EVREVEL/ui/kakuang/skill.png"
        };
    }
    public Mlxqjh()
        : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
    {
    }

    private void PlayDrainSound()
    {
        // The sound is loaded on every play and gets a fresh AudioStreamPlayer. That player frees
        // itself through QueueFree when its Finished signal fires, so repeated plays do not
        // accumulate nodes.
        AudioStreamMP3? drainSoundStream = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mltsyd.mp3");
        if (drainSoundStream != null)
        {
            AudioStreamPlayer drainSound = new AudioStreamPlayer();
            drainSound.Stream = drainSoundStream;
            drainSound.Finished += () => drainSound.QueueFree();
            NCombatRoom.Instance?.AddChildSafely(drainSound);
            drainSound.Play(0f);
        }
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // Unlike Mlxj, a play without a target does nothing and spends no further effects.
        if (cardPlay.Target == null)
        {
            return;
        }

        Creature target = cardPlay.Target;
        Creature owner = Owner.Creature;

        int drainAmount = BaseDrainAmount;
        Mlmd? numbnessPower = target.GetPower<Mlmd>();
        // The layer count is captured before the power is removed below. The bonus already
        // computed above does not depend on Mlmd still being present.
        int layers = 0;
        if (numbnessPower != null)
        {
            layers = numbnessPower.Amount;
            drainAmount += (int)(drainAmount * layers * NumbnessBonusPerLayer);
        }

        bool hasMlmllbnl = owner.HasPower<Mlmllbnl>();
        if (hasMlmllbnl)
        {
            drainAmount *= 2;
        }

        await CreatureCmd.TriggerAnim(
            owner,
            EvrevelCharacter.ResolveAnim(Owner, "yqact"),
            Owner.Character.CastAnimDelay
        );

        PlayDrainSound();

        NCreature? creatureNode = NCombatRoom.Instance?.GetCreatureNode(target);
        if (creatureNode != null)
        {
            NGaseousImpactVfx? gaseousImpactVfx = NGaseousImpactVfx.Create(creatureNode.VfxSpawnPosition, new Color("ff4444"));
            NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(gaseousImpactVfx);
        }
        NSmokyVignetteVfx? smokyVignetteVfx = NSmokyVignetteVfx.Create(new Color("ff4444"), new Color("ff4444"));
        if (smokyVignetteVfx != null)
        {
            NRun.Instance?.GlobalUi.AddChildSafely(smokyVignetteVfx);
        }

        // All Mlmd layers are consumed in one removal, whatever their count. This happens before
        // the HP change.
        if (numbnessPower != null && layers > 0)
        {
            await PowerCmd.Remove(numbnessPower);
        }

        // HP is lowered through SetCurrentHp instead of CreatureCmd.Damage, and clamped so it
        // never goes below zero. For example, a target with 6 HP and a drain of 14 is set to 0.
        int actualDamage = Math.Min(drainAmount, target.CurrentHp);
        if (actualDamage > 0)
        {
            int newHp = target.CurrentHp - actualDamage;
            await CreatureCmd.SetCurrentHp(target, (decimal)newHp);
        }

        if (drainAmount > 0)
        {
            // The heal uses the full drainAmount, not actualDamage. In the example above the owner
            // heals 14 even though the target lost only 6.
            await CreatureCmd.Heal(owner, drainAmount);
        }
    }

    protected override void OnUpgrade()
    {
        // Upgrading reduces the cost by one, from 3 to 2. The guard keeps the canonical cost from
        // going below zero.
        if (EnergyCost.Canonical > 0)
        {
            EnergyCost.UpgradeBy(-1);
        }
    }
}
