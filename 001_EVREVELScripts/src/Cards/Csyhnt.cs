/*
 * Defines a three-cost rare Power card. It plays the yqact animation and a sound, then applies
 * Csyhntpower to its owner with the amount held in its PowerVar, which is 1 by default. A
 * zero-valued variable under EVREVEL-CSYHNT-MANA-REWARD carries a shared tooltip from the
 * static_hover_tips table. Hover tips for Csyhntpower and Mlmd are shown with the card. Upgrading
 * lowers the cost by one and adds Innate.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Saves.Runs;
using Godot;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using EVREVEL.Scripts.DynamicVars;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Csyhnt()
    : ModCardTemplate(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
{
    private const int energyCost = 3;                   // 3点费用
    private const CardType type = CardType.Power;      // 卡牌类型：能力
    private const CardRarity rarity = CardRarity.Rare; // 稀有度：奇珍
    private const TargetType targetType = TargetType.Self; // 目标：自身
    private const bool shouldShowInCardLibrary = true;
    /// <summary>
    /// Seeds the PowerVar below; the applied amount is read from that var.
    /// </summary>
    private const int applyAmount = 1;                  // 检视层数固定为1

    /// <summary>
    /// The saved property, MaxUpgradeLevel and SetMaxUpgradeLevel all share _maxUpgradeLevel, which
    /// starts at 1.
    /// </summary>
    [SavedProperty] public int SavedMaxUpgradeLevel { get => _maxUpgradeLevel; set => _maxUpgradeLevel = value; }

    private int _maxUpgradeLevel = 1;
    
    public override int MaxUpgradeLevel => _maxUpgradeLevel;

    public void SetMaxUpgradeLevel(int value)
    {
        _maxUpgradeLevel = value;
    }
    
    /// <summary>
    /// The first entry holds zero and is tied to the shared EVREVEL-CSYHNT-EXTRA tooltip, while the
    /// PowerVar holds the amount that OnPlay applies.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new DynamicVar("EVREVEL-CSYHNT-MANA-REWARD", decimal.Zero)
            .WithSharedTooltip(key: "EVREVEL-CSYHNT-EXTRA", tipsTable: "static_hover_tips"),

        new PowerVar<Csyhntpower>(applyAmount)  // 检视层数
    ];
    
    public override IEnumerable<CardKeyword> CanonicalKeywords =>
    [
        MyKeywords.Yqtx
    ];
    
    /// <summary>
    /// Mlmd is listed alongside Csyhntpower even though OnPlay applies only Csyhntpower.
    /// </summary>
    protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
    [
        HoverTipFactory.FromPower<Csyhntpower>(),
        HoverTipFactory.FromPower<Mlmd>(),
    ];

    public override CardAssetProfile AssetProfile => new(
    	portraitPath: "res://EVREVEL/ui/cards/csyhnt.png",
    	framePath: GetFramePathByType()
    );

    /// <summary>
    /// type is a constant Power, so this always returns the power frame.
    /// </summary>
    private string GetFramePathByType() => type switch
    {
        CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
        CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
        CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
        _ => "res://EVREVEL/ui/cardframe.png"
    };

    // ⭐新增：播放施法音效的方法
    private void PlayCastSound()
    {
        // If the stream fails to load and comes back null, the method creates nothing and the play
        // continues silently.
        var sound = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mledsf.mp3"); // 音效路径
        if (sound != null)
        {
            var player = new AudioStreamPlayer();
            player.Stream = sound;
            player.Finished += () => player.QueueFree();
            NCombatRoom.Instance?.AddChildSafely(player);
            player.Play();
        }
    }
    
    /// <summary>
    /// The animation is awaited before the sound and the power, so the power lands after the
    /// character's CastAnimDelay.
    /// </summary>
    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // 1. 播放施法动画
        await CreatureCmd.TriggerAnim(
            Owner.Creature,
            "yqact",  
            Owner.Character.CastAnimDelay);  // 延迟等动画播放
        
        // The amount is looked up under the key Csyhntpower, which must be the key the PowerVar
        // above registers under. Changing applyAmount changes the stacks applied, 1 by default.
        PlayCastSound();
        
        // 2. 给自己施加检视（固定1层）
        await PowerCmd.Apply<Csyhntpower>(
            choiceContext,
            Owner.Creature,          
            DynamicVars["Csyhntpower"].BaseValue, 
            Owner.Creature,          
            this                    
        );
    }

    /// <summary>
    /// The cost goes from 3 to 2; the guard only matters for a cost already at 0. Innate is added
    /// in either case.
    /// </summary>
    protected override void OnUpgrade()
    {
        if (EnergyCost.Canonical > 0)
        {
            EnergyCost.UpgradeBy(-1);
        }
        // 升级：添加固有
        AddKeyword(CardKeyword.Innate);
        
    }
}
