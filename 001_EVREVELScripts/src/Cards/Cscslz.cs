/*
 * Defines a rare skill card that lets its owner take cards from the top of their draw pile into
 * hand, and that grows stronger each time it is played. Each play offers the top N draw-pile
 * cards, where N is 5 plus a saved running increment. From the second play in a turn of any card
 * of this type by the same owner, it also triggers a rupture. After that, N grows by 2 (3 once
 * upgraded) on both this instance and its deck copy. Its cost is re-evaluated when it enters
 * combat and after each other card its owner plays: it becomes free if a grant flag is set or the
 * owner's last finished play this turn carried the Cspy keyword.
 */
using System.Linq;
using MegaCrit.Sts2.Core.CardSelection;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Combat.History.Entries;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Saves.Runs;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Timeline;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using EVREVEL.Scripts.Pools;

namespace EVREVEL.Scripts.Cards;

/// <summary>
/// 慈翅星蕾
/// - 从抽牌堆顶 X 张牌中选牌送入手牌
/// - 每次打出增加翻开数目（打出+2，升级后+3）
/// - 本回合第2次起打出时触发爆裂
/// </summary>
[RegisterCard(typeof(EvrevelCardPool))]
[RequireEpoch(typeof(EVREVELAct3Epoch))]
public class Cscslz : ModCardTemplate
{
    private const int energyCost = 2;
    private const CardType type = CardType.Skill;
    private const CardRarity rarity = CardRarity.Rare;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = true;
    private const int DrawCount = 3;
    private const int BaseTopSelectCount = 5;
    private const int TopSelectIncreasePerPlay = 2;
    private const int UpgradedTopSelectIncreasePerPlay = 3;
    private const int ResolveTriggerPlayCount = 2;
    private const int BaseRuptureAmount = 6;
    /// <summary>
    /// Backs MaxUpgradeLevel. It defaults to 1, is saved through SavedMaxUpgradeLevel and can be
    /// overridden with SetMaxUpgradeLevel.
    /// </summary>
    private int _maxUpgradeLevel = 1;
    /// <summary>
    /// Effective number of top draw-pile cards offered. It always equals BaseTopSelectCount plus
    /// _increasedTopSelectCount once UpdateTopSelectCount has run.
    /// </summary>
    private int _currentTopSelectCount = BaseTopSelectCount;
    /// <summary>
    /// Running total of all per-play increases. It is saved, so the growth is kept alongside the
    /// effective count.
    /// </summary>
    private int _increasedTopSelectCount;
    /// <summary>
    /// When true, RefreshCostFromCurrentRules makes the card cost 0 and skips the Cspy check.
    /// OnPlay clears it, so a grant lasts for one play at most.
    /// </summary>
    public bool GrantedFreeByCscsyj { get; set; } = false;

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

    [SavedProperty]
    public int CurrentTopSelectCount
    {
        get => _currentTopSelectCount;
        set
        {
            // Requires a mutable instance before the stored count can change.
            AssertMutable();
            _currentTopSelectCount = value;
            // Keep dynamic var in sync so tooltips and effects use updated value
            DynamicVars["TopSelect"].BaseValue = _currentTopSelectCount;
        }
    }

    [SavedProperty]
    public int IncreasedTopSelectCount
    {
        get => _increasedTopSelectCount;
        set
        {
            AssertMutable();
            _increasedTopSelectCount = value;
        }
    }

    /// <summary>
    /// TopSelect starts from the current count so the text shows the grown value. The extra var
    /// always holds 0 and only carries a shared hover tip.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new IntVar("TopSelect", CurrentTopSelectCount),
        new EVREVEL.Scripts.DynamicVars.EdbhVar(BaseRuptureAmount),
        new DynamicVar("EVREVEL-CSCSLZ-EXTRA", 0m).WithSharedTooltip("EVREVEL-CSCSLZ-EXTRA", "static_hover_tips")
    ];

    protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
    [
    ];

    public override IEnumerable<CardKeyword> CanonicalKeywords => [MyKeywords.Cspy];

    public override CardAssetProfile AssetProfile => new(
        "res://EVREVEL/ui/cards/cscslz.png",
        null,
        GetFramePathByType(),
        null,
        null,
        null,
        "res://EVREVEL/scenes/cards/overlays/cspy.tscn"
    );
    private string GetFramePathByType()
    {
        // Picks the frame image from the type constant. For this card the constant is Skill, so
        // the skill frame is used.
        return type switch
        {
            CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
            CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
            CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
        };
    }

    public Cscslz() : base(
        energyCost,
        type,
        rarity,
        targetType,
        shouldShowInCardLibrary
    )
    {
    }

    // Helper to compute increase amount for the current play
    private int GetTopSelectIncreasePerPlay()
    {
        return IsUpgraded ? UpgradedTopSelectIncreasePerPlay : TopSelectIncreasePerPlay;
    }

    // Increase the saved increment total; the effective value is BaseTopSelectCount + IncreasedTopSelectCount.
    private void IncreaseTopSelectCountFromPlay(int amount)
    {
        // Total increments for this card instance across plays
        IncreasedTopSelectCount += amount;
        // Update effective top select count for future queries and UI
        UpdateTopSelectCount();
    }

    // Update the effective top select count based on base + increased
    private void UpdateTopSelectCount()
    {
        // Worked example: after two plays unupgraded, 5 + (2 + 2) = 9 cards are offered.
        CurrentTopSelectCount = BaseTopSelectCount + IncreasedTopSelectCount;
    }

    /// <summary>
    /// Counts finished plays this turn by the same owner of any card of this exact type, not just
    /// this instance. For example, one earlier copy played this turn gives an index of 2, which is
    /// at least 2, so the card ruptures.
    /// </summary>
    private bool ShouldRupture
    {
        get
        {
            // Check how many times this card was played this turn
            int playedCountThisTurn = CombatManager.Instance.History.CardPlaysFinished
                .Count(e => e.CardPlay.Card.GetType() == GetType() &&
                           e.CardPlay.Card.Owner == Owner &&
                           e.HappenedThisTurn(CombatState));
            
            // The current play hasn't been added to history yet, so currentPlayIndex = playedCountThisTurn + 1
            int currentPlayIndex = playedCountThisTurn + 1;
            return currentPlayIndex >= ResolveTriggerPlayCount;
        }
    }

    /// <summary>
    /// Glows gold only while the next play would be the owner's first of this type this turn, that
    /// is, one without a rupture.
    /// </summary>
    protected override bool ShouldGlowGoldInternal => !ShouldRupture;

    private async Task ChooseOneFromTopDrawPileToHand(PlayerChoiceContext choiceContext)
    {
        int selectCount = CurrentTopSelectCount;
        // A non-positive count or an empty draw pile ends the play step with nothing moved.
        if (selectCount <= 0) return;
        var drawPile = PileType.Draw.GetPile(Owner);
        if (!drawPile.Cards.Any()) return;

        // Take clamps to the pile size. With 7 offered and 3 cards in the pile, all 3 are shown.
        var topCards = drawPile.Cards.Take(selectCount).ToList();
        if (!topCards.Any()) return;

        // The player may pick as few as 0 cards, and at most 1 (2 when upgraded). The upgrade
        // state also selects which localized title is shown.
        var prefs = new CardSelectorPrefs(new LocString("cards", IsUpgraded ? "CSCSLZUP_SELECT_TITLE" : "CSCSLZ_SELECT_TITLE"), 0, IsUpgraded ? 2 : 1);
        var selectedCards = (await CardSelectCmd.FromSimpleGrid(choiceContext, topCards, Owner, prefs)).ToList();
        // Picking nothing leaves the hand unchanged.
        if (!selectedCards.Any()) return;

        foreach (var selectedCard in selectedCards)
        {
            await CardPileCmd.Add(selectedCard, PileType.Hand);
        }
    }

    private async Task TriggerRupture(PlayerChoiceContext choiceContext, int totalCount)
    {
        // 触发爆裂并传入本卡数值
        await RuptureHelper.TriggerRupture(choiceContext, Owner, totalCount, this);
    }

    private void RefreshCostFromCurrentRules()
    {
        if (GrantedFreeByCscsyj)
        {
            EnergyCost.SetThisTurnOrUntilPlayed(0);
            return;
        }

        // Cost is first reset to the base 2 for this turn, so an earlier zero does not stick when
        // the latest play no longer qualifies.
        EnergyCost.SetThisTurn(energyCost);
        // Only the owner's most recent finished play this turn matters. With no plays yet,
        // LastOrDefault returns null and both checks below are false.
        var lastPlayedCard = CombatManager.Instance.History.CardPlaysFinished
            .LastOrDefault(e => e.CardPlay.Card.Owner == Owner && e.HappenedThisTurn(CombatState));
        // Checks both the card type's canonical keywords and the instance's current keywords. Cspy
        // on either makes this card free until it is played or the turn ends.
        bool prevUsedCspyByStaticType = lastPlayedCard?.CardPlay.Card.CanonicalKeywords?.Contains(MyKeywords.Cspy) == true;
        bool prevUsedCspyByInstanceType = lastPlayedCard?.CardPlay.Card.Keywords?.Contains(MyKeywords.Cspy) == true;
        if (prevUsedCspyByStaticType || prevUsedCspyByInstanceType)
        {
            EnergyCost.SetThisTurnOrUntilPlayed(0);
        }
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // Consumes any free grant, so later cost refreshes fall back to the Cspy rule.
        GrantedFreeByCscsyj = false;

        // Check how many times this card was played this turn
        int playedCountThisTurn = CombatManager.Instance.History.CardPlaysFinished
            .Count(e => e.CardPlay.Card.GetType() == GetType() && 
                       e.CardPlay.Card.Owner == Owner && 
                       e.HappenedThisTurn(CombatState));
        
        // The current play hasn't been added to history yet, so currentPlayIndex = playedCountThisTurn + 1
        int currentPlayIndex = playedCountThisTurn + 1;

        // The cards are chosen before the rupture and before the count grows, so this play still
        // uses the count set by earlier plays.
        await ChooseOneFromTopDrawPileToHand(choiceContext);

        if (currentPlayIndex >= ResolveTriggerPlayCount)
        {
            // The rupture amount is read from the dynamic var at play time and truncated to int,
            // so changes to that var carry through.
            int ruptureAmount = (int)DynamicVars["EVREVEL-Edbh"].BaseValue;
            await TriggerRupture(choiceContext, ruptureAmount);
        }

        // Always increase the Top Select Count on play (even for the play that triggers rupture),
        // by TopSelectIncreasePerPlay (or the upgraded amount).
        int topSelectIncrease = GetTopSelectIncreasePerPlay();

        // Increase this card instance's top-select count
        IncreaseTopSelectCountFromPlay(topSelectIncrease);

        // Also increase the same counter on the deck version of this card.
        (this.DeckVersion as Cscslz)?.IncreaseTopSelectCountFromPlay(topSelectIncrease);
    }

    // Re-evaluate cost when this card enters combat or another card of the owner is played.
    public override Task AfterCardEnteredCombat(CardModel card)
    {
        // Reacts only to this card itself entering combat.
        if (card != this) return Task.CompletedTask;
        RefreshCostFromCurrentRules();
        return Task.CompletedTask;
    }

    public override Task AfterCardPlayed(PlayerChoiceContext context, CardPlay cardPlay)
    {
        // Ignores cards owned by other players and this card's own play. The play itself already
        // resets the grant flag.
        if (cardPlay.Card.Owner != Owner) return Task.CompletedTask;
        if (cardPlay.Card == this) return Task.CompletedTask;
        RefreshCostFromCurrentRules();
        return Task.CompletedTask;
    }

    /// <summary>
    /// The upgrade changes no values here; IsUpgraded alone changes the increase per play, the pick
    /// limit and the title.
    /// </summary>
    protected override void OnUpgrade()
    {
    }
}
