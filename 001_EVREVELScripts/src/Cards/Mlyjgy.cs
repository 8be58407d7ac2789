/*
 * Defines an uncommon, self-targeted Skill card with Exhaust. It applies WeakPower and Mlmd to
 * each hittable enemy and then grants gold for each of those enemies. Gold per enemy starts at 15,
 * gains 9 when the owner holds the Mltnlf relic, and doubles if the owner has Mlmllbnl. The
 * computed GoldCount variable mirrors GetGoldPerEnemy for display, so the two must change
 * together. The Weak and Mlmd amounts sit in private fields: OnUpgrade raises them and copies them
 * into the matching dynamic variables, and OnPlay reads those variables back.
 */
using System.Threading.Tasks;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Relics;
using EVREVEL.Scripts.Timeline;
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Nodes;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.TestSupport;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Characters;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.Saves.Runs;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using System.Collections.Generic;
using System.Linq;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(
    typeof(EvrevelCardPool))]
[RequireEpoch(typeof(EVREVELCardEpoch))]
public class Mlyjgy : ModCardTemplate
{
    private const int energyCost = 2;
    private const CardType type = CardType.Skill;
    private const CardRarity rarity = CardRarity.Uncommon;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = true;

    private const int BaseGoldPerEnemy = 15;
    private const int MltnlfBonusGold = 9;

    /// <summary>
    /// The upgrade limit is read by MaxUpgradeLevel and written by the saved property or
    /// SetMaxUpgradeLevel.
    /// </summary>
    private int _maxUpgradeLevel = 1;
    /// <summary>
    /// These fields seed the IntVars when CanonicalVars is built. OnUpgrade raises them and must
    /// also write the dynamic variables, because play reads the variables, not the fields.
    /// </summary>
    private int _baseWeakAmount = 2;
    private int _baseNumbnessAmount = 4;

    [SavedProperty]
    public int SavedMaxUpgradeLevel
    {
        get => _maxUpgradeLevel;
        set => _maxUpgradeLevel = value;
    }

    public override int MaxUpgradeLevel => _maxUpgradeLevel;

    public void SetMaxUpgradeLevel(int value) => _maxUpgradeLevel = value;

    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new DynamicVar("EVREVEL-MLYJGY-MANA-REWARD", 0).WithSharedTooltip("EVREVEL-MLYJGY-EXTRA", "static_hover_tips"),
        new IntVar("WeakAmount", _baseWeakAmount),
        new IntVar("NumbnessAmount", _baseNumbnessAmount),
        ModCardVars.Computed("GoldCount", BaseGoldPerEnemy, (card, target) =>
        {
            // Without a card or owner, the preview falls back to the plain 15 and ignores the
            // relic and power bonuses.
            if (card is null) return BaseGoldPerEnemy;
            var owner = card.Owner?.Creature;
            if (owner == null) return BaseGoldPerEnemy;

            var baseGold = BaseGoldPerEnemy;
            if (owner.Player?.GetRelic<Mltnlf>() != null)
            {
                // Example: 15 + 9 = 24, doubled to 48 with Mlmllbnl. Without the relic, the
                // doubled value is 30.
                baseGold += MltnlfBonusGold;
            }
            if (owner.HasPower<Mlmllbnl>()) baseGold *= 2;
            return baseGold;
        })
    ];

    public override IEnumerable<CardKeyword> CanonicalKeywords =>
        [CardKeyword.Exhaust, MyKeywords.Yqtx];

    protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
    [
        HoverTipFactory.FromPower<WeakPower>(),
        HoverTipFactory.FromPower<Mlmd>(),
        HoverTipFactory.FromPower<Mlmllbnl>()
    ];

    public override CardAssetProfile AssetProfile =>
        new CardAssetProfile("res://EVREVEL/ui/cards/mlyjgy.png", null, GetFramePathByType());

    private string GetFramePathByType() => type switch
    {
        CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
        CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
        CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
        _ => "res://EVREVEL/ui/kakuang/attack.png"
    };

    public Mlyjgy() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
    {
    }

    private bool HasMltnlfRelic()
    {
        // Expects Owner to be set; it is reached only through GetGoldPerEnemy during play.
        var relic = Owner.GetRelic<Mltnlf>();
        return relic != null;
    }

    private int GetGoldPerEnemy()
    {
        var baseGold = BaseGoldPerEnemy;
        if (HasMltnlfRelic())
        {
            baseGold += MltnlfBonusGold;
        }
        if (Owner.Creature.HasPower<Mlmllbnl>()) baseGold *= 2;
        return baseGold;
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // Reads BaseValue, which is the value OnUpgrade writes, and truncates it to int for the
        // power commands.
        var weakAmount = (int)DynamicVars["WeakAmount"].BaseValue;
        var numbnessAmount = (int)DynamicVars["NumbnessAmount"].BaseValue;

        if (CombatState == null) return;
        // The enemy list is copied before any power is applied, so the gold count uses the enemies
        // that were hittable when play began.
        var enemies = CombatState.HittableEnemies.ToList();
        var enemyCount = enemies.Count;

        await CreatureCmd.TriggerAnim(Owner.Creature, "yqact", Owner.Character.CastAnimDelay);

        foreach (var enemy in enemies)
        {
            await PowerCmd.Apply<WeakPower>(choiceContext, enemy, weakAmount, Owner.Creature, this);
            await PowerCmd.Apply<Mlmd>(choiceContext, enemy, numbnessAmount, Owner.Creature, this);
        }

        // With no enemies, no gold is granted and no sound plays. For example, three enemies with
        // the relic give 24 × 3 = 72 gold.
        if (enemyCount > 0)
        {
            var goldPerEnemy = GetGoldPerEnemy();
            var totalGold = goldPerEnemy * enemyCount;

            // Only the sound is skipped in test mode; gold is still granted.
            if (TestMode.IsOff)
            {
                SfxCmd.Play("event:/sfx/ui/gain_gold");
            }

            await PlayerCmd.GainGold(totalGold, Owner);
        }
    }

    protected override void OnUpgrade()
    {
        // Each upgrade adds 1 Weak and 2 Mlmd, so one upgrade turns 2 and 4 into 3 and 6.
        _baseWeakAmount++;
        DynamicVars["WeakAmount"].BaseValue = _baseWeakAmount;
        _baseNumbnessAmount += 2;
        DynamicVars["NumbnessAmount"].BaseValue = _baseNumbnessAmount;
    }
}
