/*
 * A 2-cost Power with the Yqtx and Mltx keywords that trades part of the owner's max HP for powers
 * and mana. Playing it damages the owner by 10% of max HP rounded up, using unblockable, unpowered
 * damage. It then applies one stack of Mlcdxnnl and 2 of Mlyq, and grants MlmlAmount mana.
 * Upgrading adds 2 to that mana and makes the card Innate.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Nodes.Cards.Holders;
using MegaCrit.Sts2.Core.Saves.Runs;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Powers;
using STS2RitsuLib;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using MegaCrit.Sts2.Core.HoverTips;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(Pools.EvrevelCardPool))]
public class Mlcdxn : ModCardTemplate
{
    private const int energyCost = 2;
    private const CardType type = CardType.Power;
    private const CardRarity rarity = CardRarity.Uncommon;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = true;

    private const int BaseMlyqAmount = 2;
    private const int BaseMlmlAmount = 2;

    private const float HpLossPercent = 0.10f;

    private int _maxUpgradeLevel = 1;
    /// <summary>
    /// Mana granted on play: 2 by default and 4 after one upgrade. The MlmlAmount var is built from
    /// this field, and OnUpgrade updates both so the shown and granted values agree.
    /// </summary>
    private int _mlmlAmount = BaseMlmlAmount;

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
        new IntVar("MlyqAmount", BaseMlyqAmount),
        new IntVar("MlmlAmount", _mlmlAmount)
    ];

    public override IEnumerable<CardKeyword> CanonicalKeywords =>
    [
        MyKeywords.Yqtx,
        MyKeywords.Mltx
    ];

    protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
    [
        HoverTipFactory.FromPower<Mlcdxnnl>()
    ];

    public override CardAssetProfile AssetProfile => new(
        PortraitPath: "res://EVREVEL/ui/cards/mlcdxn.png",
        FramePath: GetFramePathByType());

    private string GetFramePathByType() =>
    type switch
    {
        CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
        CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
        CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
        _ => throw new System.ArgumentOutOfRangeException()
    };

    public Mlcdxn() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
    {
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        var maxHp = Owner.Creature.MaxHp;
        // Fractions round up before the cast, so 75 max HP gives 7.5 and 8 HP is lost.
        var hpToLose = (int)System.Math.Ceiling(maxHp * HpLossPercent);
        // Skips the damage call when the rounded loss is 0, as happens with 0 max HP.
        if (hpToLose > 0)
        {
            // Passes no dealer and names this card as the source of the self-damage.
            await CreatureCmd.Damage(choiceContext, Owner.Creature, (decimal)hpToLose, ValueProp.Unblockable | ValueProp.Unpowered, null, this);
        }
        await PowerCmd.Apply<Mlcdxnnl>(choiceContext, Owner.Creature, 1m, Owner.Creature, this);
        // The stack count is BaseMlyqAmount, the same value the MlyqAmount var shows.
        await PowerCmd.Apply<Mlyq>(choiceContext, Owner.Creature, BaseMlyqAmount, Owner.Creature, this);

        var manaGain = _mlmlAmount;
        // Guards the mana call, so a zero or negative amount grants nothing.
        if (manaGain > 0)
        {
            await ManaConstants.GainMana(Owner, manaGain);
        }
    }

    protected override void OnUpgrade()
    {
        // Each upgrade adds 2 and overwrites the var's BaseValue to match. With the default cap of
        // 1, this gives 4.
        _mlmlAmount += 2;
        DynamicVars["MlmlAmount"].BaseValue = (decimal)_mlmlAmount;
        AddKeyword(CardKeyword.Innate);
    }
}
