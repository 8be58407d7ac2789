/*
 * Defines a 0-cost Power card with Status rarity, hidden from the card library. When played, it
 * shows a cast animation, a sound and a pink impact effect, then draws one card and grants energy.
 * After the draw, it counts the exact Cscsyt copies left in the draw pile. At two or more, it
 * exhausts every one of them and adds a Cscskc to the bottom of the hand. The one _energyGain
 * field feeds both the displayed EnergyVar and the energy actually granted.
 */
using Godot;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Saves.Runs;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Cscsyt : ModCardTemplate
{
    const int energyCost = 0;
    static readonly CardType type = CardType.Power;
    static readonly CardRarity rarity = CardRarity.Status;  // 状态牌
    static readonly TargetType targetType = TargetType.Self;
    const bool shouldShowInCardLibrary = false;  // 状态牌不能进入卡牌库
    const int drawAmount = 1;
    const int triggerCount = 2;  // 触发次数
    /// <summary>
    /// Read by CanonicalVars and by OnPlay, so changing it changes both the displayed and the
    /// granted energy.
    /// </summary>
    private int _energyGain = 1;  // 获得的能量

    /// <summary>
    /// Backs MaxUpgradeLevel through the same field that SetMaxUpgradeLevel writes, with a default
    /// of 1.
    /// </summary>
    [SavedProperty]
    public int SavedMaxUpgradeLevel
    {
        get => _maxUpgradeLevel;
        set => _maxUpgradeLevel = value;
    }
    int _maxUpgradeLevel = 1;
    
    public override int MaxUpgradeLevel => _maxUpgradeLevel;
    
    public void SetMaxUpgradeLevel(int value)
    {
        _maxUpgradeLevel = value;
    }

    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new EnergyVar(_energyGain)
    ];

    public override IEnumerable<CardKeyword> CanonicalKeywords =>
    [
        MyKeywords.Cspy
    ];

    public override CardAssetProfile AssetProfile =>
        new(
            PortraitPath: "res://EVREVEL/ui/cards/cscsyt.png",
            FramePath: GetFramePathByType(),
            PortraitBorderPath: null,
            BannerTexturePath: null,
            IconTexturePath: null,
            FrameMaterialPath: null,
            OverlayScenePath: "res://EVREVEL/scenes/cards/overlays/cspy.tscn"
        );

    private string GetFramePathByType()
    {
        // Always yields the skill frame, because the local is fixed to Power.
        var type = CardType.Power;
        return type switch
        {
            CardType.Power => "res://EVREVEL/ui/kakuang/skill.png",
            _ => null
        };
    }

    public Cscsyt() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
    {
    }

    protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
    [
        HoverTipFactory.FromCard<Cscskc>(),
    ];

    private void PlayDefendSound()
    {
        // Loaded again on every play; if the load returns null, no player is created and no sound
        // plays.
        var stream = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mlfangyu.mp3");
        if (stream == null) return;

        var player = new AudioStreamPlayer();
        player.Stream = stream;
        // 音频播放完成后自动销毁
        player.Finished += () => player.QueueFree();
        // 添加到战斗场景中播放
        NCombatRoom.Instance?.AddChildSafely(player);
        player.Play();
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // 1. 先触发施法动画（所有麦芬共用，统一触发施法动画）
        await CreatureCmd.TriggerAnim(Owner.Creature, "mfpz", Owner.Character.CastAnimDelay);
        
        // 2. 播放防御音效
        PlayDefendSound();
        
        // 3. 创建并播放防御视觉效果
        var creatureNode = NCombatRoom.Instance?.GetCreatureNode(Owner.Creature);
        // Without a creature node only the visual effect is skipped; the draw and the energy gain
        // still happen.
        if (creatureNode != null)
        {
            // 使用玩家战斗节点的 VFX 生成位置，创建粉色的防御特效
            var vfx = NGaseousImpactVfx.Create(creatureNode.VfxSpawnPosition, new Color("ff69b4"));
            NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(vfx);
        }
        
        // 效果1: 抽1张牌
        await CardPileCmd.Draw(choiceContext, drawAmount, Owner);
        
        // 效果2: 获得1能量
        await PlayerCmd.GainEnergy(_energyGain, Owner);

        // 效果3: 检查抽牌后抽牌堆中是否有2张「诫真之痛」
        var drawPile = PileType.Draw.GetPile(Owner);
        // The count runs after the draw, so a copy just drawn is no longer counted: with three in
        // the pile and one of them drawn, two remain and the branch runs.
        var cscsytCards = drawPile.Cards.Where(c => c.GetType() == typeof(Cscsyt)).ToList();
        
        // Every matching copy is exhausted, not only triggerCount of them.
        if (cscsytCards.Count >= triggerCount)
        {
            // 效果4: 除去所有「诫真之痛」
            foreach (var card in cscsytCards)
            {
                await CardCmd.Exhaust(choiceContext, card);
            }

            // 效果5: 生成「辅都院」到当前手牌
            if (CombatState != null)
            {
                // A null CombatState skips only this creation; the exhaustion above has already
                // taken place.
                var generatedCard = CombatState.CreateCard<Cscskc>(Owner);
                await CardPileCmd.AddGeneratedCardToCombat(generatedCard, PileType.Hand, Owner, CardPilePosition.Bottom);
                // 等待一段时间，让辅都院先触发
                await Cmd.Wait(0.5f);
            }
        }
    }

    protected override void OnUpgrade()
    {
    }
}
