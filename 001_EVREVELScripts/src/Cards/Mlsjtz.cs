/*
 * Defines a rare, exhausting, self-targeted skill card for the EVREVEL pool that applies the
 * Mlewhh power to its owner when an EvrevelCharacter plays it. The number of stacks comes from the
 * Bsjs dynamic variable plus a fixed bonus. Upgrading lowers the energy cost and raises that
 * variable. Besides energy, the card carries a secondary Mana cost set in the constructor, and a
 * computed ManaCost variable lowers the shown value by the owner's Mlxhtz power amount. Whether
 * the card can be played depends on the owner's character and on the hand holding no card with the
 * Mlcf keyword.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Saves.Runs;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Combat.SecondaryResources;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using EVREVEL.Scripts.DynamicVars;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Timeline;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
[RequireEpoch(typeof(EVREVELEliteEpoch))]
public class Mlsjtz : ModCardTemplate
{
    private const int energyCost = 3;
    private const CardType type = CardType.Skill;
    private const CardRarity rarity = CardRarity.Rare;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = true;
    private int _maxUpgradeLevel = 1;

    // 基础值
    private const int BaseManaCost = 7; // 基础消耗7费
    private const int BaseIncrease = 1; // 基础增加1

    /// <summary>
    /// The upgrade limit defaults to one and is persisted here, so a value set through
    /// SetMaxUpgradeLevel survives saving and loading; MaxUpgradeLevel reports it.
    /// </summary>
    [SavedProperty] public int SavedMaxUpgradeLevel { get => _maxUpgradeLevel; set => _maxUpgradeLevel = value; }
    public override int MaxUpgradeLevel => _maxUpgradeLevel;
    public void SetMaxUpgradeLevel(int value) => _maxUpgradeLevel = value;

    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        ModCardVars.Computed(
            "ManaCost",
            BaseManaCost,
            (card, target) =>
            {
                // 检查当前玩家是否有Mlxhtz（Mana层数）的power
                var owner = card?.Owner?.Creature;
                // A missing card, owner or creature counts as zero Mlxhtz, which leaves the value
                // at 7. Otherwise the amount is subtracted and clamped at zero, so 3 stacks give 4
                // and 9 stacks give 0.
                int mlxhtzAmount = owner?.GetPowerAmount<Mlxhtz>() ?? 0;
                // 如果mlxhtzAmount大于0，则费用减去mlxhtzAmount，否则保持7
                return mlxhtzAmount > 0 ? Math.Max(0, BaseManaCost - mlxhtzAmount) : BaseManaCost;
            }
        ),
        new BsjsVar(1)
    ];

    public override IEnumerable<CardKeyword> CanonicalKeywords => [CardKeyword.Exhaust, MyKeywords.Mltx, MyKeywords.MlJx];

    protected override IEnumerable<IHoverTip> AdditionalHoverTips => [
        HoverTipFactory.FromPower<Mlewhh>()
    ];

    /// <summary>
    /// Adds the fixed BaseIncrease to the Bsjs variable's base value: unupgraded this is 1 + 1 = 2
    /// stacks, and after one upgrade it is 2 + 1 = 3.
    /// </summary>
    private int GetIncreaseAmount()
    {
        // 使用DynamicVar获取当前卡牌的增加值
        return (int)DynamicVars["EVREVEL-Bsjs"].BaseValue + BaseIncrease;
    }

    private bool IsEvrevelCharacter()
    {
        return Owner?.Character is EvrevelCharacter;
    }

    protected override bool IsPlayable
    {
        get
        {
            if (!base.IsPlayable) return false;
            if (!IsEvrevelCharacter()) return false; // 非MFML角色不可打出
            // 检查手牌中是否有Mlcf牌
            var mlcfCount = PileType.Hand.GetPile(Owner).Cards.Count(card => 
                card.CanonicalKeywords != null && card.CanonicalKeywords.Contains(MyKeywords.Mlcf));
            // A single card in hand whose canonical keywords include Mlcf is enough to block play;
            // cards with a null keyword list never match.
            if (mlcfCount > 0) return false;
            return true;
        }
    }

    public override CardAssetProfile AssetProfile => new(
        PortraitPath: "res://EVREVEL/ui/cards/mlsjtz.png",
        PackedPortraitPath: null,
        FramePath: GetFramePathByType()
    );

    private string GetFramePathByType()
    {
        return type switch
        {
            CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
            _ => "res://EVREVEL/ui/kakuang/skill.png"
        };
    }

    public Mlsjtz() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
    {
        // The Mana secondary cost is fixed at BaseManaCost here, and the computed ManaCost
        // variable only returns a value without writing back to it.
        SecondaryCosts().Set(ManaConstants.FullId, BaseManaCost);
    }

    public override async Task OnEnqueuePlayVfx(Creature target)
    {
        await CreatureCmd.TriggerAnim(Owner.Creature, "cast", Owner.Character.CastAnimDelay);
    }
    
    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // Repeats the character check from IsPlayable, so a play by any other owner ends here with
        // no sound and no power.
        if (!IsEvrevelCharacter()) return;
        
        // 播放音效
        var audioStream = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mlsjtz.mp3");
        if (audioStream != null)
        {
            var player = new AudioStreamPlayer();
            player.Stream = audioStream;
            // The player frees itself once the clip finishes, so each play leaves no lasting audio
            // node.
            player.Finished += () => player.QueueFree();
            NCombatRoom.Instance?.AddChildSafely(player);
            player.Play();
        }
        
        int increaseAmount = GetIncreaseAmount();
        
        // 给禁官之印施加状态
        await PowerCmd.Apply<Mlewhh>(choiceContext, Owner.Creature, increaseAmount, Owner.Creature, this);
    }

    protected override void OnUpgrade()
    {
        if (EnergyCost.Canonical > 0)
        {
            // The cost drops by one only while it is above zero, so the base 3 becomes 2. The Bsjs
            // raise adds one stack to every later play.
            EnergyCost.UpgradeBy(-1);
        }

        DynamicVars["EVREVEL-Bsjs"].UpgradeValueBy(1m);
    }
}
