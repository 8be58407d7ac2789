/*
 * Defines a rare Power card that is locked behind an epoch and costs 3 energy, and that, when
 * played, gives its owner one stack of the Mlmpcn power. It can't be played while any card in the
 * owner's hand carries the Mlcf keyword. Queueing the play triggers a cast animation and sound
 * before OnPlay applies the power. Upgrading lowers the energy cost by one.
 */
using Godot;
using MegaCrit.Sts2.Core.Assets;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Logging;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes;
using MegaCrit.Sts2.Core.Nodes.Cards;
using MegaCrit.Sts2.Core.Nodes.Cards.Holders;
using MegaCrit.Sts2.Core.Nodes.CommonUi;
using MegaCrit.Sts2.Core.Nodes.Osk;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Nodes.Vfx.Backgrounds;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Timeline;
using MegaCrit.Sts2.Core.Timeline.Epochs;
using MegaCrit.Sts2.Core.Nodes.TopBar;
using MegaCrit.Sts2.Core.Context;
using MegaCrit.Sts2.Core.DevConsole;
using MegaCrit.Sts2.Core.GameActions;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Map;
using MegaCrit.Sts2.Core.Odds;
using MegaCrit.Sts2.Core.Random;
using MegaCrit.Sts2.Core.Rooms;
using MegaCrit.Sts2.Core.Runs;
using MegaCrit.Sts2.Core.Saves.Runs;
using MegaCrit.Sts2.Core.Sounds;
using MegaCrit.Sts2.Core.TestSupport;
using MegaCrit.Sts2.Core.Vfx;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using System.Threading.Tasks;
using STS2RitsuLib.Cards;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using EVREVEL.Scripts.Cards;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Timeline;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
[RequireEpoch(typeof(EVREVELAct1Epoch))]
public class Mlmp : ModCardTemplate
{
    /// <summary>
    /// Default cap of 1 means one upgrade; the saved property below persists any change made
    /// through SetMaxUpgradeLevel.
    /// </summary>
    private int _maxUpgradeLevel = 1;
    private const int energyCost = 3;
    private const CardType type = CardType.Power;
    private const CardRarity rarity = CardRarity.Rare;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = true;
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
    /// Empty because the card shows no numbers of its own; the power amount is the fixed 1 in
    /// OnPlay.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars
    {
        get =>
        [
        ];
    }

    public override IEnumerable<CardKeyword> CanonicalKeywords =>
    [
        MyKeywords.Mltx,
        MyKeywords.MlJx
    ];

    /// <summary>
    /// Keeps every base playability check and adds one more, so this only ever makes the card
    /// harder to play.
    /// </summary>
    protected override bool IsPlayable
    {
        get
        {
            if (!base.IsPlayable)
                return false;

            // Checks each hand card's canonical keywords, not any added later in combat; one Mlcf
            // card in hand, for example, gives a count of 1 and blocks the play.
            var mlcfInHandCount = PileType.Hand.GetPile(this.Owner).Cards
                .Count(card => card.CanonicalKeywords != null &&
                               card.CanonicalKeywords.Contains(MyKeywords.Mlcf));

            return mlcfInHandCount == 0;
        }
    }

    /// <summary>
    /// Shows tips for the Mlmpcn power this card applies and for the Mlmpfs card, without that
    /// card's dynamic numbers.
    /// </summary>
    protected override IEnumerable<IHoverTip> AdditionalHoverTips => new[]
    {
        HoverTipFactory.FromPower<Mlmpcn>(),
        HoverTipFactory.FromCard<Mlmpfs>(showDynamicValues: false)
    };

    public override CardAssetProfile AssetProfile => new CardAssetProfile(
        PortraitPath: "res://EVREVEL/ui/cards/mlmp.png", // 卡图路径
        AttackFramePath: GetFramePathByType() // 卡框路径
    );

    /// <summary>
    /// The type constant is Power, so this returns the power frame.
    /// </summary>
    private string GetFramePathByType()
    {
        return type switch
        {
            CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
            CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
            CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
            _ => "res://EVREVEL/ui/kakuang/skill.png"
        };
    }


    /// <summary>
    /// The 3 energy, Power type and Self target set here are the values OnUpgrade and IsPlayable
    /// start from.
    /// </summary>
    public Mlmp() : base(
        energyCost, // 能量消耗=3
        type, // 牌的类型=能力
        rarity, // 牌的稀有度=稀有
        targetType,
        shouldShowInCardLibrary
    )
    {
    }

    /// <summary>
    /// 播放施放音效
    /// </summary>
    private void PlayCastSound()
    {
        // 加载音效文件
        var castSoundStream = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/castyx.mp3");
        // A missing or unloadable file just skips the sound; the new player frees itself once
        // playback finishes.
        if (castSoundStream != null)
        {
            var player = new AudioStreamPlayer
            {
                Stream = castSoundStream // 设置播放的音效流
            };

            // 设置播放完成后的清理逻辑（这里是自动释放该播放器节点）
            player.Finished += () => player.QueueFree();

            NCombatRoom.Instance?.AddChildSafely(player);

            // 开始播放音效
            player.Play();
        }
    }

    /// <summary>
    /// Runs when the play is queued, so the animation and sound come before OnPlay applies the
    /// power.
    /// </summary>
    public override async Task OnEnqueuePlayVfx(Creature? target)
    {
        // 播放施放动画
        await CreatureCmd.TriggerAnim(Owner.Creature, "cast", Owner.Character.CastAnimDelay);

        // 播放施放音效
        PlayCastSound();
    }

    /// <summary>
    /// Applies exactly one stack, with the owner as both target and source and this card as the
    /// cause.
    /// </summary>
    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // 为玩家施加一层能力
        await PowerCmd.Apply<Mlmpcn>(
            choiceContext,
            Owner.Creature, // 目标是玩家本体
            1, // 应用的数值为1
            Owner.Creature, // 来源为玩家本体
            this
        );
    }

    /// <summary>
    /// The guard keeps the cost from going below zero: an unupgraded 3 becomes 2, and a card
    /// already at 0 is left unchanged.
    /// </summary>
    protected override void OnUpgrade()
    {
        // 将卡牌能量消耗减少1点
        if (EnergyCost.Canonical > 0)
        {
            EnergyCost.UpgradeBy(-1);
        }
    }
}
