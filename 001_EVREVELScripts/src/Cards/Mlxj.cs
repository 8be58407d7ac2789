/*
 * A one-energy Attack card whose damage scales with the owner's Mlyq amount rather than a fixed
 * number. Per hit, damage is Mlyq × multiplier / 100, doubled if the owner has Mlmllbnl. It hits
 * twice if the target has any Mlmd, and each hit also applies Weak. The same formula is written
 * twice: once in the "DamagePreview" and "HitCount" computed variables used for display, and once
 * in OnPlay for the real effect. OnUpgrade keeps the private fields and the dynamic variables in
 * step, so any formula change must be made in both places.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Godot;
using MegaCrit.Sts2.Core.Saves.Runs;
namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mlxj : ModCardTemplate
{
    private const int energyCost = 1;
    private const CardType type = CardType.Attack;
    private const CardRarity rarity = CardRarity.Uncommon;
    private const TargetType targetType = TargetType.AnyEnemy;
    private const bool shouldShowInCardLibrary = true;

    private int _maxUpgradeLevel = 1;

    /// <summary>
    /// Holds a percentage, so 200 means double the Mlyq amount. OnPlay reads this field, while the
    /// preview reads the "DamageMultiplier" variable.
    /// </summary>
    private int _damageMultiplier = 200;
    private int _weakPerHit = 1;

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
        new DynamicVar("EVREVEL-MLXJ-MANA-REWARD", 0m).WithSharedTooltip("EVREVEL-MLXJ-EXTRA", "static_hover_tips"),
        new IntVar("DamageMultiplier", _damageMultiplier),
        ModCardVars.Computed(
            "DamagePreview",
            0m,
            (card, target) =>
            {
                if (card == null) return 0m;
                Creature? owner = card.Owner?.Creature;
                if (owner == null) return 0m;
                int mlyqAmount = owner.GetPowerAmount<Mlyq>();
                // This fallback matches the field's starting value and is used only if the
                // variable is missing.
                int multiplier = 200;
                if (card.DynamicVars.TryGetValue("DamageMultiplier", out var multVar))
                {
                    multiplier = (int)multVar.BaseValue;
                }
                // Integer division truncates. For example, Mlyq 7 with multiplier 200 gives 14, or
                // 28 with Mlmllbnl. Mlyq 5 with 300 after an upgrade gives 15.
                int damagePerHit = mlyqAmount * multiplier / 100;
                if (owner.HasPower<Mlmllbnl>())
                {
                    damagePerHit *= 2;
                }
                return damagePerHit;
            }
        ),
        ModCardVars.Computed(
            "HitCount",
            1m,
            (card, target) =>
            {
                // With no target under the cursor the preview assumes one hit, because Mlmd on the
                // target cannot be checked.
                if (target == null) return 1m;
                return target.GetPowerAmount<Mlmd>() > 0 ? 2 : 1;
            }
        ),
        new IntVar("WeakCount", _weakPerHit),
    ];
    public override IEnumerable<CardKeyword> CanonicalKeywords => [MyKeywords.Yqtx];

    protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
        [
            HoverTipFactory.FromPower<WeakPower>(),
            HoverTipFactory.FromPower<Mlmd>(),
            HoverTipFactory.FromPower<Mlmllbnl>()
        ];
    public override CardAssetProfile AssetProfile => new CardAssetProfile(
         PortraitPath: "res://EVREVEL/ui/cards/mlxj.png",
         FramePath: GetFramePathByType()
     );

    // 根据卡牌类型返回对应的边框场景路径
    private string GetFramePathByType()
    {
        return type switch
        {
            CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
            CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
            CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
            CardType.Status => "res://EVREVEL/ui/kakuang/status.png",
            CardType.Quest => "res://EVREVEL/ui/kakuang/skill.png",
            _ => "res://EVREVEL/ui/kakuang/skill.png"
        };
    }

    public Mlxj()
        : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
    {
    }

    private async Task PerformAttack(PlayerChoiceContext choiceContext, Creature target, int damage, int weakAmount)
    {
        // Weak is applied after each hit's damage. On a double hit the target therefore receives
        // Weak twice, for example 2 stacks unupgraded or 4 upgraded.
        await CreatureCmd.Damage(choiceContext, target, damage, DamageProps.card, Owner.Creature, this);
        if (weakAmount > 0)
        {
            await PowerCmd.Apply<WeakPower>(
                choiceContext,
                target,
                weakAmount,
                Owner.Creature,
                this
            );
        }
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // Throws rather than returning quietly if the play has no target, unlike the silent return
        // in Mlxqjh.
        ArgumentNullException.ThrowIfNull(cardPlay.Target);
        Creature target = cardPlay.Target;
        int mlyqAmount = Owner.Creature.GetPowerAmount<Mlyq>();
        bool hasMlmllbnl = Owner.Creature.HasPower<Mlmllbnl>();

        // Mlyq and Mlmllbnl are read once before any hit, so both hits use the same damage even if
        // the first hit changes either power.
        int damagePerHit = mlyqAmount * _damageMultiplier / 100;
        if (hasMlmllbnl)
        {
            damagePerHit *= 2;
        }

        int weakPerHit = _weakPerHit;

        bool hasNumbness = target.GetPowerAmount<Mlmd>() > 0;
        // Any positive Mlmd amount gives exactly two hits. More stacks do not add more hits.
        int hitCount = hasNumbness ? 2 : 1;

        for (int i = 0; i < hitCount; i++)
        {
            await PerformAttack(choiceContext, target, damagePerHit, weakPerHit);
        }
    }

    protected override void OnUpgrade()
    {
        // The field and the variable are updated together so that the preview and the real attack
        // agree. One upgrade gives multiplier 300 and 2 Weak per hit.
        _damageMultiplier += 100;
        DynamicVars["DamageMultiplier"].BaseValue = _damageMultiplier;

        _weakPerHit += 1;
        DynamicVars["WeakCount"].BaseValue = _weakPerHit;
    }
}
