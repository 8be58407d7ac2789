/*
 * Defines a zero-cost rare skill that plays a scream effect, gives its owner Mlhddlpower if they
 * lack it, and grants mana from a stored amount that shrinks by two after each play. The amount
 * lives in CurrentManaGain, which is saved with the card and mirrored into the MlmlAmount display
 * variable. Each play lowers it on both the combat copy and its deck version, so the reduction
 * also sticks to the deck card. The card can only be played while no card in hand carries the Mlcf
 * keyword.
 */
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using STS2RitsuLib.Interop.AutoRegistration;
using EVREVEL.Scripts.Powers;
using STS2RitsuLib.Scaffolding.Content;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Saves.Runs;
using MegaCrit.Sts2.Core.ValueProps;
using Godot;
using System;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mlhddl : ModCardTemplate
{
    private const int energyCost = 0;
    private const CardType type = CardType.Skill;
    private const CardRarity rarity = CardRarity.Rare;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = true;

    // 初始变量设置  
    private const int BaseManaGain = 33;
    private const int ManaGainReducePerPlay = 2;
    /// <summary>
    /// Defaults to 1 and is restored through SavedMaxUpgradeLevel; MaxUpgradeLevel reports it
    /// directly.
    /// </summary>
    private int _maxUpgradeLevel = 1;
    /// <summary>
    /// Starts at 33 and drops by 2 per play, clamped at zero, so gains run 33, 31, 29 down to 1 on
    /// the seventeenth play, and later plays give no mana.
    /// </summary>
    private int _currentManaGain = BaseManaGain;

    // 存储升级次数  
    [SavedProperty]
    public int SavedMaxUpgradeLevel { get => _maxUpgradeLevel; set => _maxUpgradeLevel = value; }

    // 获取卡牌最大升级等级  
    public override int MaxUpgradeLevel => _maxUpgradeLevel;

    // 保留动态设置升级等级的方法，确保向下兼容  
    public void SetMaxUpgradeLevel(int value)
    {
        _maxUpgradeLevel = value;
    }

    // 使用 SavedProperty 保存当前法力获得  
    [SavedProperty]
    public int CurrentManaGain
    {
        get => _currentManaGain;
        set
        {
            AssertMutable();
            // Negative values are stored as zero, and MlmlAmount is updated alongside so the shown
            // number matches what OnPlay will grant.
            _currentManaGain = Math.Max(0, value);
            DynamicVars["MlmlAmount"].BaseValue = _currentManaGain;
        }
    }

    // 卡牌的动态变量  
    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new IntVar("MlmlAmount", CurrentManaGain),
    ];

    // 获取卡牌基础关键词  
    public override IEnumerable<CardKeyword> CanonicalKeywords =>
    [
        CardKeyword.Exhaust, MyKeywords.Mltx, MyKeywords.MlJx,
    ];

    // 提示框设置  
    protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
    [
        HoverTipFactory.FromPower<Mlhddlpower>(),
    ];

    // 当玩家的手牌中没有汇聚词条的牌时，该牌才可打出  
    protected override bool IsPlayable
    {
        get
        {
            // Base playability rules are checked first, so the hand scan only runs when the card
            // could otherwise be played.
            if (!base.IsPlayable)
            {
                return false;
            }

            // Counts hand cards whose canonical keyword list includes Mlcf, skipping cards with a
            // null list; a single such card makes this card unplayable.
            int mlcfInHandCount = PileType.Hand.GetPile(Owner).Cards.Count(card =>
                card.CanonicalKeywords != null && card.CanonicalKeywords.Contains(MyKeywords.Mlcf));

            return mlcfInHandCount == 0;
        }
    }

    // 设置卡框样式  
    public override CardAssetProfile AssetProfile => new(
        "res://EVREVEL/ui/cards/mlhddl.png",
        null,
        GetFramePathByType()
    );

    private string GetFramePathByType()
    {
        // Because type is fixed to Skill here, the skill frame is chosen.
        return type switch
        {
            CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
            CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
            CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
            _ => "res://EVREVEL/ui/kakuang/attack.png",
        };
    }

    public Mlhddl() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
    {
    }

    // =====================================================
    // 获取单次奖励的减值  
    // =====================================================  
    private int GetManaGainReducePerPlay()
    {
        return ManaGainReducePerPlay; // 每次打出减少2  
    }

    // =====================================================  
    // 应用减值逻辑  
    // =====================================================  
    private void ReduceManaGainFromPlay()
    {
        CurrentManaGain = Math.Max(0, CurrentManaGain - GetManaGainReducePerPlay());
    }

    // 播放音效的私有方法  
    private void PlaySound()
    {
        var sound = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mlcfh.mp3");
        if (sound != null)
        {
            // The player frees itself when playback finishes and is attached to the combat room
            // only when one exists.
            var player = new AudioStreamPlayer();
            player.Stream = sound;
            player.Finished += () => player.QueueFree();
            NCombatRoom.Instance?.AddChildSafely(player);
            player.Play();
        }
    }

    private async Task PlayScreamEffect()
    {
        VfxCmd.PlayOnCreatureCenter(Owner.Creature, "vfx/vfx_scream");
        PlaySound();
        // Waits for the cast animation and then a further 0.3 seconds before OnPlay moves on to
        // the power and mana steps.
        await CreatureCmd.TriggerAnim(Owner.Creature, "cast", Owner.Character.CastAnimDelay);
        await Cmd.Wait(0.3f);
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        await PlayScreamEffect();
        // The power is applied at one stack and only when absent, so repeat plays don't stack it.
        if (!Owner.Creature.HasPower<Mlhddlpower>())
        {
            await PowerCmd.Apply<Mlhddlpower>(choiceContext, Owner.Creature, 1m, Owner.Creature, this);
        }

        // 先获取当前法力值用于恢复法力  
        int manaGain = CurrentManaGain;
        // The gain is read before the reduction below, so a play at 33 grants 33 and leaves 31; at
        // zero the mana call is skipped.
        if (manaGain > 0)
        {
            await ManaConstants.GainMana(Owner, manaGain, this);
        }

        ReduceManaGainFromPlay();

        // 在本次乱局扩散影响之下，之后的乱局扩散奖励减值，且变化应用到升级后的牌上  
        if (DeckVersion is Mlhddl deckVersion)
        {
            // The deck copy keeps its own saved CurrentManaGain, so it has to be reduced
            // separately or its amount would stay unchanged.
            deckVersion.ReduceManaGainFromPlay();
        }
    }

    protected override void OnUpgrade()
    {
        // Upgrading only adds Retain; the mana amount and its reduction are unaffected.
        AddKeyword(CardKeyword.Retain);
    }
}
