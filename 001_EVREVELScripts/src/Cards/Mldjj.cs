/*
 * Defines a two-energy rare Skill card that also carries a secondary cost of 2 under
 * ManaConstants.FullId. When played, it applies Mldjjnl to its owner with 5 stacks, or 7 after an
 * upgrade. It cannot be played while any card in hand has the Mlcf keyword. When the play is
 * enqueued it runs the owner's "mfpz" animation and then a cast sound. The stack count is held in
 * _stackCount, which both OnPlay and the StackCount var read, and OnUpgrade keeps the two in step.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Saves.Runs;
using EVREVEL.Scripts.DynamicVars;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using STS2RitsuLib.Cards.DynamicVars;
using MegaCrit.Sts2.Core.Models.Cards;
using STS2RitsuLib.Combat.SecondaryResources;
using System.Collections.Generic;
using Godot;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using EVREVEL.Scripts.Powers;
using MegaCrit.Sts2.Core.Nodes.Vfx;
namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mldjj : ModCardTemplate
{
    private const int energyCost = 2;
    private const CardType type = CardType.Skill;
    private const CardRarity rarity = CardRarity.Rare;
    private const TargetType targetType = TargetType.Self;

    private const bool shouldShowInCardLibrary = true;

    private int _maxUpgradeLevel = 1;

    private int _stackCount = BaseStackCount;

    private const int BaseManaCost = 2;
    private const int BaseStackCount = 5;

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
    /// StackCount takes _stackCount's value at the time this list is read. OnUpgrade also writes
    /// the var directly, so the shown and applied stacks stay equal.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [

        ModCardVars.Int("StackCount", _stackCount),

        ModCardVars.Computed("ManaCost", BaseManaCost, (card, _) =>
            {
                var owner = card?.Owner?.Creature;
                var mlxhtzAmount = owner?.GetPowerAmount<Mlxhtz>() ?? 0;
                // Mlxhtz lowers the figure one for one, clamped at 0. With 1 stack the result is
                // 1; with 3 it is max(0, -1) = 0. A missing owner or no Mlxhtz gives the base 2.
                return mlxhtzAmount > 0 ? Math.Max(0, BaseManaCost - mlxhtzAmount) : BaseManaCost;
            }
        )
    ];

    public override IEnumerable<CardKeyword> CanonicalKeywords =>
    [
        MyKeywords.Mltx,
        MyKeywords.MlJx
    ];

    protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
    [
        HoverTipFactory.FromPower<Mldjjnl>()
    ];

    protected override bool IsPlayable
    {
        get
        {
            if (!base.IsPlayable) return false;
            // Counts hand cards whose canonical keywords include Mlcf. A card with null keywords
            // does not match, and a single match is enough to block play.
            var mlcfInHandCount = PileType.Hand.GetPile(Owner)
                .Cards.Count(card =>
                {
                    var keywords = card.CanonicalKeywords;
                    return keywords != null && keywords.Contains(MyKeywords.Mlcf);
                });
            if (mlcfInHandCount > 0) return false;
            return true;
        }
    }

    public override CardAssetProfile AssetProfile => new(
        "res://EVREVEL/ui/cards/mldjj.png",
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
        return type switch
        {
            CardType.Skill        => "res://EVREVEL/ui/kakuang/skill.png",
            _  => "res://EVREVEL/ui/kakuang/attack.png"
        };
    }

    public Mldjj() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
    {
        // Registers the mana secondary cost at its base of 2 on each new instance. The ManaCost
        // var above is a separate, derived figure.
        this.SecondaryCosts().Set(ManaConstants.FullId, BaseManaCost);
    }

    // 播放施放音效
    private void PlayCastSound()
    {
        var sound = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mlfangyu.mp3");
        // If the sound resource cannot be loaded, the cast simply has no audio.
        if (sound == null) return;

        var player = new AudioStreamPlayer
        {
            Stream = sound
        };
        // Frees the player node once playback ends, so repeated casts do not leave nodes behind.
        player.Finished += () => player.QueueFree();
        NCombatRoom.Instance?.AddChildSafely(player);
        player.Play();
    }

    public override async Task OnEnqueuePlayVfx(Creature? target)
    {
        // Waits on the owner's "mfpz" animation trigger, using the character's cast delay, before
        // the sound starts.
        await CreatureCmd.TriggerAnim(Owner.Creature, "mfpz", Owner.Character.CastAnimDelay);
        PlayCastSound();
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        await PowerCmd.Apply<Mldjjnl>(choiceContext, Owner.Creature, _stackCount, Owner.Creature, this);
    }

    protected override void OnUpgrade()
    {
        // Each upgrade adds 2 stacks, so 5 becomes 7.
        _stackCount += 2;
        DynamicVars["StackCount"].BaseValue = _stackCount;
    }
}
