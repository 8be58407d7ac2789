/*
 * Grants its owner Strength, then strikes one enemy a repeated number of times, and permanently
 * raises its own Strength grant when those hits kill a target whose powers all allow Fatal
 * effects. The grant is 1 plus BonusKillCount, so this one counter drives both the Strength
 * applied and the PowerVar shown on the card. After a qualifying kill, the counter goes up on this
 * instance and is copied to its deck version.
 */
using BaseLib.Abstracts;
using BaseLib.Utils;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.Saves.Runs;
using MegaCrit.Sts2.Core.ValueProps;

namespace Brinovik.BrinovikCode.Cards.Rare;

public class Ghost_Collection : BrinovikCard
{
    private const int _baseStrength = 1;
    private const int _baseDamage = 2;
    private const int _baseRepeat = 3;
    /// <summary>
    /// Counts qualifying kills, and each one adds 1 to the Strength granted on play. Example: after
    /// two Fatal kills the card grants 1 + 2 = 3 Strength.
    /// </summary>
    [SavedProperty]
    public int BonusKillCount { get; set; } = 0;
    private int CurrentStrength => _baseStrength + BonusKillCount;

    public override string PortraitPath => CardPortrait("GhostCollection.png");

    public Ghost_Collection() : base(1, CardType.Attack, CardRarity.Rare, TargetType.AnyEnemy) { }

    /// <summary>
    /// The Strength var takes CurrentStrength when it is created, and UpdateStrengthDisplay later
    /// rewrites its BaseValue when the kill counter changes.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars =>
        [
            new DamageVar(_baseDamage, DamageProps.card),
            new PowerVar<StrengthPower>(CurrentStrength),
            new RepeatVar(_baseRepeat)
        ];

    protected override IEnumerable<IHoverTip> ExtraHoverTips => [
        HoverTipFactory.FromPower<StrengthPower>(),
        HoverTipFactory.Static(StaticHoverTip.Fatal)
    ];

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay) {
        // The card targets one enemy, so a null target throws before any Strength is applied.
        ArgumentNullException.ThrowIfNull(cardPlay.Target, nameof(cardPlay.Target));
        await PowerCmd.Apply<StrengthPower>(
            choiceContext, Owner.Creature, CurrentStrength, Owner.Creature, this);

        // Fatal eligibility is checked before the hits, while the target is still alive. If even
        // one power vetoes it, the whole play is blocked from earning the kill bonus.
        bool shouldTriggerFatal = cardPlay.Target.Powers.All(p => p.ShouldOwnerDeathTriggerFatal());
        var repeats = DynamicVars.Repeat.IntValue;
        bool anyKilled = false;
        for (int i = 0; i < repeats; i++) {
            await BrinovikAnimHelper.PlayAttackAsync(Owner.Creature, 3.0f);
            // The loop does not stop early on a kill, so later iterations still issue their
            // attack. Each hit uses the damage var's base value.
            var hitResult = await DamageCmd.Attack(DynamicVars.Damage.BaseValue)
                .FromCard(this)
                .Targeting(cardPlay.Target)
                .Execute(choiceContext);
            // A kill flag on any nested result marks the play, so one killing hit among several is
            // enough.
            if (hitResult.Results.SelectMany(r => r).Any(r => r.WasTargetKilled))
                anyKilled = true;
        }
        BrinovikAnimHelper.SwitchToIdle();

        // Both conditions are needed. Example: if a vetoing power was present, killing the target
        // still adds nothing.
        if (shouldTriggerFatal && anyKilled) {
            BonusKillCount++;
            UpdateStrengthDisplay();
            // The count is assigned rather than incremented, so the deck version ends up matching
            // this instance even if it held a different value before.
            if (DeckVersion is Ghost_Collection deckVersion) {
                deckVersion.BonusKillCount = BonusKillCount;
                deckVersion.UpdateStrengthDisplay();
            }
        }
    }

    private void UpdateStrengthDisplay() {
        if (DynamicVars["StrengthPower"] is PowerVar<StrengthPower> strVar)
            strVar.BaseValue = CurrentStrength;
    }

    /// <summary>
    /// Adds one hit and one damage per hit, so three hits of 2 become four hits of 3.
    /// </summary>
    protected override void OnUpgrade() {
        DynamicVars.Repeat.UpgradeValueBy(1);
        DynamicVars.Damage.UpgradeValueBy(1);
    }
}
