/*
 * Defines a rare, self-targeted power card that costs 2 energy. When played, it triggers the
 * owner's cast animation, plays a sound and applies one stack of the Mlnqlxnl power to the owner.
 * Its card face adds the Cspy overlay scene and hover tips for Mlnqlxnl and Cszz. The upgrade cap
 * sits in a saved property with a setter, and upgrading makes the card Innate.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Godot;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using STS2RitsuLib.Interop.AutoRegistration;
using EVREVEL.Scripts.Keywords; 
using MegaCrit.Sts2.Core.Assets;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Cards;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Saves.Runs;
using STS2RitsuLib.Scaffolding.Content;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Nodes;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mlnqlx : ModCardTemplate
{
    /// <summary>
    /// Cap of 1 by default. It is saved with the card, so a value set through SetMaxUpgradeLevel is
    /// what MaxUpgradeLevel reports.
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

    private const int energyCost = 2;
    private const CardType type = CardType.Power;
    private const CardRarity rarity = CardRarity.Rare;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = true;

    /// <summary>
    /// Empty, so the card text has no numeric variables.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        
    ];

    public override IEnumerable<CardKeyword> CanonicalKeywords => new[] { 
        MyKeywords.Cspy
    };

    /// <summary>
    /// Positional profile: the art, the frame from GetFramePathByType, and the Cspy overlay scene
    /// in the seventh slot, with the other slots null.
    /// </summary>
    public override CardAssetProfile AssetProfile => new(
        "res://EVREVEL/ui/cards/mlnqlx.png",
        null,
        GetFramePathByType(),
        null,
        null,
        null,
        "res://EVREVEL/scenes/cards/overlays/cspy.tscn"
    );

    /// <summary>
    /// type is the const Power, so the power frame is always chosen.
    /// </summary>
    private string GetFramePathByType() => type switch
    {
        CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
        CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
        CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
        _ => throw new ArgumentException("Invalid card type")
    };

    protected override IEnumerable<IHoverTip> AdditionalHoverTips => new[]
    {
        HoverTipFactory.FromPower<EVREVEL.Scripts.Powers.Mlnqlxnl>(),
        HoverTipFactory.FromCard<Cszz>()
    };

    public Mlnqlx()
        : base(
            canonicalEnergyCost: energyCost,
            type: type,
            rarity: rarity,
            targetType: targetType,
            shouldShowInCardLibrary: shouldShowInCardLibrary)
    {
    }
    
    private void PlayCastSound()
    {
        var stream = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mledsf.mp3");
        if (stream != null)
        {
            var player = new AudioStreamPlayer();
            player.Stream = stream;
            player.Finished += () => player.QueueFree();
            NCombatRoom.Instance?.AddChildSafely(player);
            player.Play();
        }
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // Passes the animation name "Cast" with a capital C, while the other card passes lowercase
        // "cast".
        await CreatureCmd.TriggerAnim(Owner.Creature, "Cast", Owner.Character.CastAnimDelay);
        PlayCastSound();
        // Applies one stack to the owner, with the owner as applier and this card as source.
        await PowerCmd.Apply<Mlnqlxnl>(choiceContext, Owner.Creature, 1m, Owner.Creature, this, false);
    }

    protected override void OnUpgrade()
    {
        // The upgrade adds Innate and changes no numbers; with the default cap of 1 it happens
        // once.
        AddKeyword(CardKeyword.Innate); 
    }
}
