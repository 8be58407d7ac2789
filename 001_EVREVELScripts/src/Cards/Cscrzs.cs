/*
 * Defines a one-energy common skill that targets one enemy. Playing it applies Mlgwrh stacks to
 * that enemy, takes away as much Strength as the Mlgwrh count actually rose, and then calls the
 * rupture helper if the enemy's next move still shows attack intents that total zero damage. The
 * card also reacts to its own exhaustion: in a live combat, it lowers the Strength of every
 * hittable enemy. Its maximum upgrade level lives in a field exposed as a saved property.
 */
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.MonsterMoves.Intents;
using MegaCrit.Sts2.Core.Saves.Runs;
using MegaCrit.Sts2.Core.ValueProps;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using EVREVEL.Scripts.DynamicVars;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Cscrzs() : ModCardTemplate(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
{
    private const int energyCost = 1;
    private const CardType type = CardType.Skill;
    private const CardRarity rarity = CardRarity.Common;
    private const TargetType targetType = TargetType.AnyEnemy;
    private const bool shouldShowInCardLibrary = true;

    /// <summary>
    /// Backs both MaxUpgradeLevel and SavedMaxUpgradeLevel, starting at 1, so a limit set through
    /// SetMaxUpgradeLevel is stored with the card's saved state.
    /// </summary>
    private int _maxUpgradeLevel = 1;

    [SavedProperty]
    public int SavedMaxUpgradeLevel
    {
        get => _maxUpgradeLevel;
        set => _maxUpgradeLevel = value;
    }

    public override int MaxUpgradeLevel => _maxUpgradeLevel;

    public void SetMaxUpgradeLevel(int value) => _maxUpgradeLevel = value;

    protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
    [
        HoverTipFactory.FromPower<Mlgwrh>()
    ];

    /// <summary>
    /// Bsjs supplies the Mlgwrh amount read in OnPlay: 3 by default, and 5 after OnUpgrade adds 2.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new BsjsVar(3),
        new EdbhVar(3)
    ];

    // Exhaust: loss amount depends on upgrade state.
    private int GetExhaustStrengthLoss() => this.IsUpgraded ? 3 : 2;

    // Rupture: amount base 3, upgraded +0.
    private int GetRuptureAmount() => this.IsUpgraded ? 3 : 3;

    public override IEnumerable<CardKeyword> CanonicalKeywords => [MyKeywords.Cspy];

    public override CardAssetProfile AssetProfile => new(
        PortraitPath: "res://EVREVEL/ui/cards/cscrzs.png",
        FramePath: GetFramePathByType(),
        OverlayScenePath: "res://EVREVEL/scenes/cards/overlays/cspy.tscn"
    );

    /// <summary>
    /// Because type is the constant Skill, this switch always yields the skill frame path.
    /// </summary>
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
    /// Sums GetTotalDamage of every AttackIntent in the target's next move, computed against the
    /// owner's creature. It returns true only when at least one attack intent exists, so a move
    /// without attacks is told apart from attacks that total zero. No monster or no next move gives
    /// false with damage 0.
    /// </summary>
    private bool TryGetTargetAttackIntentDamage(Creature target, out int enemyDamage)
    {
        enemyDamage = 0;
        var nextMove = target.Monster?.NextMove;
        if (nextMove == null)
            return false;

        var hasAttackIntent = false;
        foreach (var intent in nextMove.Intents)
        {
            if (intent is not AttackIntent attackIntent)
                continue;

            hasAttackIntent = true;
            enemyDamage += attackIntent.GetTotalDamage([Owner.Creature], target);
        }

        return hasAttackIntent;
    }

    // ==================== Exhaust Hook ====================
    // 由牌自身的 AfterCardExhausted 在被打出的时候监听「自己被消耗了」事件，
    // 跟在被消耗的时候进行 Strength Loss
    public override async Task AfterCardExhausted(PlayerChoiceContext choiceContext, CardModel card, bool causedByEthereal)
    {
        // 只关心 “刚刚被消耗的是我自己”
        if (!ReferenceEquals(card, this))
            return;

        // Acts only when the exhausted card is this one, the combat is live and at least one enemy
        // can be hit. Each enemy then gets a Strength change of -2, or -3 once upgraded, applied
        // one enemy after another.
        var combatState = Owner.Creature.CombatState;
        if (combatState == null || !combatState.IsLiveCombat())
            return;

        // 避免空目标施加 debuff
        List<Creature> enemies = combatState.HittableEnemies.ToList();
        if (enemies.Count == 0)
            return;

        int exhaustStrengthLoss = GetExhaustStrengthLoss();
        if (!(exhaustStrengthLoss > 0))
            return;

        // 全体减少这么多力量
        foreach (var enemy in enemies)
        {
            await PowerCmd.Apply<StrengthPower>(
                choiceContext,
                enemy,
                -exhaustStrengthLoss, // 负数表示减少
                Owner.Creature, // source
                this, // cardSource
                false
            );
        }
    }

    // Rupture: 引爆（全体生效），amount = 3（升级 +0）
    private async Task TriggerRupture(
        PlayerChoiceContext choiceContext,
        int totalCount)
    {
        await RuptureHelper.TriggerRupture(
            choiceContext,
            Owner,
            totalCount,
            this,
            false
        );
    }

    protected override async Task OnPlay(
        PlayerChoiceContext choiceContext,
        CardPlay cardPlay
    )
    {
        if (cardPlay.Target == null) return;

        // A non-positive amount ends the play early, so neither the Strength loss nor the rupture
        // check happens.
        int mlgwrhAmount = (int)DynamicVars["EVREVEL-Bsjs"].BaseValue;
        if (!(mlgwrhAmount > 0))
            return;

        // The Mlgwrh count is read before and after the apply, so the Strength loss equals what
        // really landed. Going from 1 to 4 stacks gives 3 applied and -3 Strength; if the count
        // does not rise, no Strength is taken.
        int beforePowerAmount = cardPlay.Target.GetPowerAmount<Mlgwrh>();

        // 使用力量变化
        await PowerCmd.Apply<Mlgwrh>(
            choiceContext,
            cardPlay.Target,
            mlgwrhAmount, // amount
            Owner.Creature, // source
            this, //  cardSource
            false
        );

        int afterPowerAmount = cardPlay.Target.GetPowerAmount<Mlgwrh>();
        int actuallyApplied = afterPowerAmount - beforePowerAmount;

        if (actuallyApplied > 0)
        {
            await PowerCmd.Apply<StrengthPower>(
                choiceContext,
                cardPlay.Target,
                -actuallyApplied, // 负数是丧失
                Owner.Creature,
                this,
                false
            );
        }

        // Intent damage is read only after the Mlgwrh and Strength changes have been awaited, so
        // it reflects them. Rupture fires only for attack intents totalling exactly 0; a target
        // with no attack intent never triggers it.
        bool hasAttackIntent = TryGetTargetAttackIntentDamage(cardPlay.Target, out int targetAttackIntentDamage);
        if (hasAttackIntent && targetAttackIntentDamage == 0)
        {
            await TriggerRupture(choiceContext, GetRuptureAmount());
        }
    }

    protected override void OnUpgrade()
    {
        // Raises the Mlgwrh amount from 3 to 5; the exhaust Strength loss separately moves from 2
        // to 3 through IsUpgraded.
        DynamicVars["EVREVEL-Bsjs"].UpgradeValueBy(2);
    }

}
