/*
 * A three-energy Power card that, when played, applies a power to its owner: Mlwxjynl before
 * upgrade and Mlwxjynl2 after. The tooltip checks IsUpgraded the same way, so it names the power
 * that will be applied. The amount comes from the ApplyAmount variable. It starts at 2, and
 * upgrading raises it to 3 and lowers the cost from 3 to 2.
 */
using MegaCrit.Sts2.Core.Commands;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands.Builders;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Logging;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Characters;
using MegaCrit.Sts2.Core.Nodes;
using MegaCrit.Sts2.Core.Nodes.Vfx.Backgrounds;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Vfx.Backgrounds;
using MegaCrit.Sts2.Core.Random;
using MegaCrit.Sts2.Core.Saves.Runs;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Keywords;
using Godot;
using MegaCrit.Sts2.Core.Nodes.Cards;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx.Cards;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Relics;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Combat.SecondaryResources;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mlxgjs : ModCardTemplate
{
    private const int energyCost = 3;
    private const CardType type = CardType.Power;
    private const CardRarity rarity = CardRarity.Ancient;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = true;
    /// <summary>
    /// The run save keeps this field through SavedMaxUpgradeLevel, and MaxUpgradeLevel returns it,
    /// so SetMaxUpgradeLevel changes how many upgrades the card accepts.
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
    private const int BaseApplyAmount = 2;

    protected override IEnumerable<DynamicVar> CanonicalVars =>
        [new IntVar("ApplyAmount", BaseApplyAmount), new PowerVar<Mlwxjynl>(BaseApplyAmount)];

    public override IEnumerable<CardKeyword> CanonicalKeywords =>
    [
        MyKeywords.Mlfl,
        MyKeywords.MlJx
    ];

    /// <summary>
    /// The tooltip follows IsUpgraded, so it names the same power OnPlay will apply.
    /// </summary>
    protected override IEnumerable<IHoverTip> AdditionalHoverTips
        => IsUpgraded
            ? [HoverTipFactory.FromPower<Mlwxjynl2>()]
            : [HoverTipFactory.FromPower<Mlwxjynl>()];

    public override CardAssetProfile AssetProfile => new
        (PortraitPath: "res://EVREVEL/ui/cards/mlxgjs.png", FramePath: GetFramePathByType()
        );

    // 根据卡牌类型设置边框图片
    private string GetFramePathByType()
    {
        // type is the constant Power, so this resolves to the power frame.
        return type switch
        {
            CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
            CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
            CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
            _ => "res://EVREVEL/ui/kakuang/attack.png",
        };
    }

    public Mlxgjs() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
    {
    }

    #region 音效

    private void PlayCastSound()
    {
        var castSound = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mljw.mp3");
        if (castSound != null)
        {
            var player = new AudioStreamPlayer
            {
                Stream = castSound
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
        // The jsbuff animation is awaited with the character's cast delay, so the sound and the
        // power come after it.
        await CreatureCmd.TriggerAnim(Owner.Creature, "jsbuff", Owner.Character.CastAnimDelay);
        PlayCastSound();

        // This is read at play time, so it reflects any upgrade: 2 before, 3 after.
        int applyAmount = (int)this.DynamicVars["ApplyAmount"].BaseValue;
        // Upgrading swaps the power type as well as the amount. An upgraded copy applies Mlwxjynl2
        // with 3, and an unupgraded one applies Mlwxjynl with 2.
        if (IsUpgraded)
        {
            await PowerCmd.Apply<Mlwxjynl2>(
                choiceContext,
                target: Owner.Creature,
                amount: applyAmount,
                applier: Owner.Creature,
                cardSource: this);
        }
        else
        {
            await PowerCmd.Apply<Mlwxjynl>(
                choiceContext,
                target: Owner.Creature,
                amount: applyAmount,
                applier: Owner.Creature,
                cardSource: this);
        }
    }

    protected override void OnUpgrade()
    {
        // ✅ 把费用降低 1 点，最低 0 点
        if (this.EnergyCost.Canonical > 0)
        {
            // With the canonical cost of 3 this gives 2; a card already at 0 is left unchanged.
            this.EnergyCost.UpgradeBy(-1);
        }

        // ✅ 强化后层数 +1
        this.DynamicVars["ApplyAmount"].UpgradeValueBy(1);
    }
}
