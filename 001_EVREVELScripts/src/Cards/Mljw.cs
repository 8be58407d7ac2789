/*
 * Defines an uncommon 2-energy power card that also has a secondary mana cost of 3. Playing it
 * runs the "jsbuff" animation, plays a cast sound, and applies _gainAmount stacks of Mljwnl to the
 * owner. Upgrading raises that amount from 3 to 5 and updates its displayed var. A computed
 * ManaCost var shows the mana cost reduced by the owner's Mlxhtz stacks, and the hover tips add
 * entries for Mllxnl and Mljwnl.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EVREVEL.Scripts.DynamicVars;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Timeline;
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Nodes;
using MegaCrit.Sts2.Core.Settings;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Saves;
using MegaCrit.Sts2.Core.Saves.Runs;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.ValueProps;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Combat.SecondaryResources;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
[RequireEpoch(typeof(EVREVELAct2Epoch))]
public class Mljw : ModCardTemplate
{
    private const int energyCost = 2;
    private const CardType type = CardType.Power;
    private const CardRarity rarity = CardRarity.Uncommon;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = true;

    private const int BaseManaCost = 3;

    [SavedProperty]
    public int SavedMaxUpgradeLevel
    {
        get => _maxUpgradeLevel;
        set => _maxUpgradeLevel = value;
    }

    private int _maxUpgradeLevel = 1;

    public override int MaxUpgradeLevel => _maxUpgradeLevel;

    public void SetMaxUpgradeLevel(int value)
    {
        _maxUpgradeLevel = value;
    }

    /// <summary>
    /// Mutable, unlike the constants, because OnUpgrade adds to it. Both the BsjsVar and OnPlay
    /// read its current value.
    /// </summary>
    private int _gainAmount = 3;

    protected override IEnumerable<DynamicVar> CanonicalVars
    {
        get => new DynamicVar[]
        {
            new BsjsVar(_gainAmount),
            ModCardVars.Computed(
                name: "ManaCost",
                baseValue: BaseManaCost,
                compute: static (card, _) =>
                {
                    // The null-conditional chain counts a card with no owner or creature as 0
                    // stacks. Results: 0 stacks gives 3, 2 stacks give 1, and 5 stacks give 0,
                    // because Math.Max keeps the value from going below zero.
                    var mlxhtzAmount = card?.Owner?.Creature?.GetPowerAmount<Mlxhtz>() ?? 0;
                    return mlxhtzAmount <= 0
                        ? BaseManaCost
                        : Math.Max(0, BaseManaCost - mlxhtzAmount);
                }
            )
        };
    }

    public override IEnumerable<CardKeyword> CanonicalKeywords => [MyKeywords.Mlfl, MyKeywords.Mltx];

    protected override IEnumerable<IHoverTip> AdditionalHoverTips => [HoverTipFactory.FromPower<Mllxnl>(), HoverTipFactory.FromPower<Mljwnl>()];

    public override CardAssetProfile AssetProfile => new(
        PortraitPath: $"res://EVREVEL/ui/cards/mljw.png",
        PicturedPreviewLargePath: null,
        FramePath: GetFramePathByType(),
        FrameMaterialPath: null,
        BannerTexturePath: null,
        BannerMaterialPath: null,
        OverlayPath: null,
        FrameOutlineTexturePath: null,
        FrameMaskTexturePath: null,
        PortraitMaterialPath: null,
        PictureMaterialPath: null,
        BannerTextTexturePath: null,
        BannerTextMaterialPath: null,
        OrbTexturePath: null,
        OrbFrameLayerTexturePath: null,
        OrbBackdropMaskTopPath: null,
        OrbPortraitLayerTexturePath: null,
        OrbSmallBorderPath: null,
        OrbLargeBorderPath: null,
        OrbUiMaterialPath: null,
        AttackOverPortraitPath: null,
        AttackBackgroundLargePath: null,
        VisualStyle: CardVisualStyle.Default
    );

    private string GetFramePathByType()
    {
        return type switch
        {
            CardType.Attack => $"res://EVREVEL/ui/kakuang/attack.png",
            CardType.Skill => $"res://EVREVEL/ui/kakuang/skill.png",
            CardType.Power => $"res://EVREVEL/ui/kakuang/power.png",
            _ => $"res://EVREVEL/ui/kakuang/skill.png"
        };
    }

    public Mljw() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
    {
        // Sets the fixed base mana cost of 3 under the mana resource id. The computed ManaCost var
        // above is a separate value and does not change this setting.
        this.SecondaryCosts().Set(ManaConstants.FullId, BaseManaCost);
    }

    private void PlayCastSound()
    {
        // If the stream fails to load, no player node is created and nothing is played.
        var stream = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mljw.mp3");
        if (stream != null)
        {
            var player = new AudioStreamPlayer();
            player.Stream = stream;
            // The player frees itself when playback ends, so no player node is left behind after
            // the sound finishes.
            player.Finished += () => player.QueueFree();
            NCombatRoom.Instance?.AddChildSafely(player);
            player.Play();
        }
    }

    // 原始出牌
    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        await CreatureCmd.TriggerAnim(Owner.Creature, "jsbuff", Owner.Character.CastAnimDelay);
        PlayCastSound();
        await PowerCmd.Apply<Mljwnl>(choiceContext, Owner.Creature, _gainAmount, Owner.Creature, this);
    }

    // 淬炼
    protected override void OnUpgrade()
    {
        _gainAmount += 2;
        // Writes the new amount into the var stored under the "EVREVEL-Bsjs" key, so after an
        // upgrade the card text shows 5, matching what OnPlay applies.
        DynamicVars["EVREVEL-Bsjs"].BaseValue = _gainAmount;
    }
}
