/*
 * Defines a two-cost uncommon skill that lets its owner exhaust Status or Curse cards from hand,
 * up to a limit. The owner gains one Mlyq stack per card exhausted, and every hittable enemy gets
 * Mlmd. OnPlay returns early when the hand holds no such card, so no selection screen opens.
 * Otherwise the number of cards picked drives every later step. OnUpgrade raises _maxSelectCount
 * and copies it into MaxSelect, so the shown limit matches the one OnPlay uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Godot;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using MegaCrit.Sts2.Core.CardSelection;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Cards;
using MegaCrit.Sts2.Core.Nodes;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Saves.Runs;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using CardType = MegaCrit.Sts2.Core.Entities.Cards.CardType;
using Hook = MegaCrit.Sts2.Core.Hooks.Hook;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mllqzb : ModCardTemplate
{
    // 基础费用 - 2费
    private const int energyCost = 2;
    private const CardType type = CardType.Skill;
    private const CardRarity rarity = CardRarity.Uncommon;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = true;

    // 麻痹倍数：选择 1 张卡 = 麻痹 5 层（基础）
    private const int NumbnessMultiplier = 5;

    /// <summary>
    /// Backs MaxUpgradeLevel. It starts at 1 and changes only through the saved property or
    /// SetMaxUpgradeLevel.
    /// </summary>
    private int _maxUpgradeLevel = 1;

    [SavedProperty] public int SavedMaxUpgradeLevel
    {
        get => _maxUpgradeLevel;
        set => _maxUpgradeLevel = value;
    }

    public override int MaxUpgradeLevel => _maxUpgradeLevel;

    public void SetMaxUpgradeLevel(int value)
    {
        _maxUpgradeLevel = value;
    }

    // 添加选择次数属性
    private int _maxSelectCount = 3;

    // 动态变量
    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new IntVar("MaxSelect", _maxSelectCount),
        new DynamicVar("EVREVEL-MLLQZB-MANA-REWARD", 0m).WithSharedTooltip("EVREVEL-MLLQZB-EXTRA", "static_hover_tips"),
    ];

    public Mllqzb() : base(
        energyCost,
        type,
        rarity,
        targetType,
        shouldShowInCardLibrary
    ) {}

    public override IEnumerable<CardKeyword> CanonicalKeywords => new[] { MyKeywords.Yqtx };

    protected override IEnumerable<IHoverTip> AdditionalHoverTips => new IHoverTip[]
    {
        HoverTipFactory.FromPower<Mlmllbnl>()
    };

    public override CardAssetProfile AssetProfile =>
        new CardAssetProfile("res://EVREVEL/ui/cards/mllqzb.png", null, GetFramePathByType());

    private string GetFramePathByType()
    {
        return "res://EVREVEL/ui/kakuang/skill.png";
    }

    // 播放施放音效
    private void PlayCastSound()
    {
        // The stream is loaded on each play. If it fails to load, the card plays silently and the
        // rest of OnPlay is unaffected.
        var audioStream = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mledsf.mp3");
        if (audioStream != null)
        {
            var player = new AudioStreamPlayer();
            player.Stream = audioStream;
            // Each play creates its own player node, and the node frees itself once playback ends,
            // so repeated plays don't pile up nodes.
            player.Finished += () => player.QueueFree();
            NCombatRoom.Instance?.AddChildSafely(player);
            player.Play();
        }
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        await CreatureCmd.TriggerAnim(this.Owner.Creature, "yqact", this.Owner.Character.CastAnimDelay);
        PlayCastSound();

        var handCards = PileType.Hand.GetPile(this.Owner).Cards;
        // This list only decides whether to open the selection. The selection itself filters the
        // hand with the same Status-or-Curse test.
        var candidates = handCards.Where(c => c.Type == CardType.Status || c.Type == CardType.Curse).ToList();

        if (candidates.Count == 0)
            return;

        int maxSelect = _maxSelectCount;
        // A minimum of 0 lets the player confirm with nothing picked, which ends the play below
        // with no Mlyq or Mlmd applied.
        var prefs = new CardSelectorPrefs(new LocString("cards", "MLLQZB_SELECT_TITLE"), 0, maxSelect);

        var selectedCards = await CardSelectCmd.FromHand(
            choiceContext,
            this.Owner,
            prefs,
            c => c.Type == CardType.Status || c.Type == CardType.Curse,
            this
        );

        if (selectedCards == null || !selectedCards.Any())
            return;

        int consumedCount = selectedCards.Count();
        foreach (var card in selectedCards)
        {
            await CardCmd.Exhaust(choiceContext, card, false, false);
        }

        // 获得大亏诅咒：消耗N张牌，获得N层大亏
        if (consumedCount > 0)
        {
            await PowerCmd.Apply<Mlyq>(choiceContext, this.Owner.Creature, consumedCount, this.Owner.Creature, this, false);
        }

        // For example, exhausting 2 cards gives 2 Mlyq stacks and 10 Mlmd on each enemy, or 20
        // while the owner has Mlmllbnl. The Mlmllbnl check runs after the cards are exhausted and
        // Mlyq is gained.
        int numbnessAmount = consumedCount * NumbnessMultiplier;
     
        bool hasMlmllbnl = this.Owner.Creature.HasPower<Mlmllbnl>();
        if (hasMlmllbnl)
        {
            numbnessAmount *= 2;
        }

        // Every currently hittable enemy gets the full amount, not a share of it.
        if (numbnessAmount > 0 && this.CombatState != null)
        {
            foreach (var enemy in this.CombatState.HittableEnemies)
            {
                await PowerCmd.Apply<Mlmd>(choiceContext, enemy, numbnessAmount, this.Owner.Creature, this, false);
            }
        }
    }

    protected override void OnUpgrade()
    {
        // The upgrade drops the cost from 2 to 1, and this guard keeps a zero-cost card from going
        // negative.
        if (EnergyCost.Canonical > 0)
        {
            EnergyCost.UpgradeBy(-1);
        }

        // 升级后选择次数 +1
        _maxSelectCount += 1;
        // Keeps the displayed MaxSelect in step with the field OnPlay actually reads. For example,
        // 3 becomes 4 after the upgrade.
        DynamicVars["MaxSelect"].BaseValue = _maxSelectCount;
    }
}
