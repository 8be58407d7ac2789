/*
 * Defines an event-rarity attack that hits all enemies, exhausts and is hidden from the card
 * library. Playing it plays a sound and a horizontal-line and vignette effect. It then applies
 * Mlsxnl to every hittable enemy once for every five cards across the owner's draw, discard and
 * exhaust piles. While in hand, it lowers its own energy cost for the combat by the owner's Mlyq
 * stacks each time the same owner plays a card with the Cspy keyword.
 */
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Settings;
using MegaCrit.Sts2.Core.Nodes;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Saves;
using MegaCrit.Sts2.Core.Saves.Runs;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Scaffolding.Content;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;

using System.Threading.Tasks;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Cscskc() : ModCardTemplate(energyCost, type, rarity, targetType,
    shouldShowInCardLibrary)
{
    private const int energyCost = 44;
    private const CardType type = CardType.Attack;
    private const CardRarity rarity = CardRarity.Event;
    private const TargetType targetType = TargetType.AllEnemies;
    private const bool shouldShowInCardLibrary = false;

    // 存储对象初始值
    private int _maxUpgradeLevel = 1;

    [SavedProperty]
    public int SavedMaxUpgradeLevel { get => _maxUpgradeLevel; set => _maxUpgradeLevel = value; }

    public override int MaxUpgradeLevel => _maxUpgradeLevel;

    public void SetMaxUpgradeLevel(int value) => _maxUpgradeLevel = value;

    /// <summary>
    /// The EXTRA variable is a fixed 0 that carries a shared tooltip keyed by its own name.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new DynamicVar("EVREVEL-CSCSKC-EXTRA", 0m).WithSharedTooltip("EVREVEL-CSCSKC-EXTRA", "static_hover_tips"),
        ModCardVars.Computed(
            key: "ApplyStacks",
            defaultValue: 0m,
            dynamicValueCalculator: (card, target) =>
            {
                // Returns 0 with no card or outside a live combat. Otherwise it is the integer
                // division of the three pile sizes by 5, so 12 + 7 + 4 = 23 cards give 4 and 4
                // cards give 0.
                if (card == null)
                    return 0m;

                var cs = card.CombatState;
                if (cs == null || !cs.IsLiveCombat())
                    return 0m;

                // 抽牌 + 弃牌 + 消耗
                int draw = PileType.Draw.GetPile(card.Owner).Cards.Count;
                int discard = PileType.Discard.GetPile(card.Owner).Cards.Count;
                int exhaust = PileType.Exhaust.GetPile(card.Owner).Cards.Count;

                int total = draw + discard + exhaust;
                return total / 5; // 每5张叠加一次
            })
    ];

    public override IEnumerable<CardKeyword> CanonicalKeywords => [CardKeyword.Exhaust];

    // 鼠标悬停时出现的悬浮框
    protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
    [
        HoverTipFactory.FromPower<Mlsxnl>(),
        HoverTipFactory.FromPower<Mlyq>()
    ];

    // 素材
    public override CardAssetProfile AssetProfile => new(
        PortraitPath: "res://EVREVEL/ui/cards/cscskc.png",
        FramePath: GetFramePathByType()
    );

    private string GetFramePathByType()
    {
        return type switch
        {
            CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
            CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
            CardType.Power => AssetPaths.Frame_Power,
            _ => "res://EVREVEL/ui/kakuang/attack.png"
        };
    }

    /// <summary>
    /// Plays the sound through a player attached to the combat room if one exists, and frees the
    /// player when playback ends.
    /// </summary>
    private void PlaySound()
    {
        var stream = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mlcskc.mp3");
        if (stream != null)
        {
            AudioStreamPlayer player = new AudioStreamPlayer();
            player.Stream = stream;

            player.Finished += () => player.QueueFree();

            NCombatRoom.Instance?.AddChildSafely(player);

            player.Play();
        }
    }

    private void PlayHorizontalLinesEffect()
    {
        Color effectColor = new Color("FF69B4");
        // Fast mode uses 0.2, giving 0.8 + 1.6 = 2.4 seconds for the line effect; other modes use
        // 0.3, giving 3.2 seconds.
        double timeMultiplier = SaveManager.Instance.PrefsSave.FastMode == FastModeType.Fast ? 0.2 : 0.3;
        float vfxTime = (float)(0.8 + 8.0 * timeMultiplier);

        NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(
            NHorizontalLinesVfx.Create(effectColor, vfxTime, true)
        );

        // The vignette goes to the run's global UI rather than to the combat effects container.
        NRun.Instance?.GlobalUi.AddChildSafely(
            NSmokyVignetteVfx.Create(effectColor, effectColor)
        );
    }

    /// <summary>
    /// Uses the same formula as the ApplyStacks variable, read at play time without the live-combat
    /// check; for example, 10 cards in total give 2 stacks.
    /// </summary>
    private int GetApplyStacksFromPileCount()
    {
        int drawCount = PileType.Draw.GetPile(base.Owner).Cards.Count;
        int discardCount = PileType.Discard.GetPile(base.Owner).Cards.Count;
        int exhaustCount = PileType.Exhaust.GetPile(base.Owner).Cards.Count;

        int total = drawCount + discardCount + exhaustCount;
        return total / 5;
    }

    public override Task AfterCardPlayed(PlayerChoiceContext context, CardPlay cardPlay)
    {
        // Ignores cards from other players. A card counts as Cspy if the keyword is in either its
        // canonical or its current keyword list.
        if (!ReferenceEquals(cardPlay.Card.Owner, Owner))
            return Task.CompletedTask;

        bool isSpecial =
            (cardPlay.Card.CanonicalKeywords != null && cardPlay.Card.CanonicalKeywords.Contains(MyKeywords.Cspy)) ||
            (cardPlay.Card.Keywords != null && cardPlay.Card.Keywords.Contains(MyKeywords.Cspy));

        if (!isSpecial)
            return Task.CompletedTask;
        // The reduction applies only while this card sits in hand, once per qualifying play, and
        // adds up over the combat. With 2 Mlyq stacks, three Cspy plays lower the cost by 6; with
        // no Mlyq nothing changes.
        if (PileType.Hand.GetPile(Owner).Cards.Contains(this))
        {
            var owner = Owner.Creature;
            int mlyqAmount = owner.GetPowerAmount<Mlyq>();
            if (mlyqAmount > 0)
            {
                EnergyCost.AddThisCombat(-mlyqAmount, false);
            }
        }
        return Task.CompletedTask;
    }

    protected override async Task OnPlay(
        PlayerChoiceContext choiceContext,
        CardPlay cardPlay)
    {
        PlaySound();
        PlayHorizontalLinesEffect();

        int applyStacks = GetApplyStacksFromPileCount();
        // With fewer than five cards across the piles, the play ends after the sound and effects
        // and applies nothing.
        if (applyStacks <= 0)
            return;

        if (CombatState == null)
            return;
        // Mlsxnl goes to all hittable enemies as separate awaited single-stack applications, one
        // round per stack, rather than as one application of the full amount.
        for (int i = 0; i < applyStacks; i++)
        {
            await PowerCmd.Apply<Mlsxnl>(
                choiceContext,
                CombatState.HittableEnemies,
                1m,
                Owner.Creature,
                this,
                false
            );
        }
    }

    protected override void OnUpgrade()
    {
    }
}
