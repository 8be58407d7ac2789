/*
 * Defines a 3-energy Power card played on its owner. When played it removes all of the owner's
 * block, applies one stack of Mlmllbnl, and then grants one stack of either Mlyqfj or Mlyqfj2
 * depending on whether the card is upgraded. The hover tips use the same upgraded check as the
 * play logic, so the card text shows the power that will actually be given. Neither power is
 * stacked past its first application. The upgraded play replaces an existing Mlyqfj with Mlyqfj2,
 * while the unupgraded play does nothing further if Mlyqfj2 is already present. The upgrade cap is
 * a field rather than a constant, so the value saved with the run or set through
 * SetMaxUpgradeLevel is what MaxUpgradeLevel reports.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Saves.Runs;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Timeline;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
[RequireEpoch(typeof(EVREVELVictoryEpoch))]
public class Mlyqzb : ModCardTemplate
{
    private const int energyCost = 3;
    private const CardType type = CardType.Power;
    private const CardRarity rarity = CardRarity.Event;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = true;
    
    /// <summary>
    /// Starts at 1, and the SavedProperty below writes it to the run save and reads it back, so a
    /// cap changed through SetMaxUpgradeLevel survives a reload.
    /// </summary>
    private int _maxUpgradeLevel = 1;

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

    private const int ApplyAmount = 1;

    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new IntVar("PowerAmount", ApplyAmount)
    ];

    public override IEnumerable<CardKeyword> CanonicalKeywords =>
    [
        MyKeywords.Yqtx
    ];

    /// <summary>
    /// The upgraded card lists Mlmllbnl with Mlyqfj2, and the unupgraded card lists Mlmllbnl with
    /// Mlyqfj, matching the two branches of OnPlay.
    /// </summary>
    protected override IEnumerable<IHoverTip> AdditionalHoverTips
    {
        get
        {
            if (IsUpgraded)
            {
                return new[]
                {
                    HoverTipFactory.FromPower<Mlmllbnl>(),
                    HoverTipFactory.FromPower<Mlyqfj2>(),
                };
            }

            return new[]
            {
                HoverTipFactory.FromPower<Mlmllbnl>(),
                HoverTipFactory.FromPower<Mlyqfj>(),
            };
        }
    }

    public Mlyqzb() : base(
        canonicalEnergyCost: energyCost,
        type: type,
        rarity: rarity,
        target: targetType,
        showInCardLibrary: shouldShowInCardLibrary)
    {
    }

    public override CardAssetProfile AssetProfile => new CardAssetProfile(
        PortraitPath: "res://EVREVEL/ui/cards/mlyqzb.png",
        FramePath: GetFramePathByType()
    );


    private string GetFramePathByType()
    {
        const CardType c = CardType.Power;
        // The switch tests the local constant Power rather than the card's type, so it always
        // returns power.png.
        return c switch
        {
            CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
            CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
            CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
            _ => "res://EVREVEL/ui/kakuang/skill.png",
        };
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        await CreatureCmd.TriggerAnim(Owner.Creature, "cast", Owner.Character.CastAnimDelay);

        // Strips the whole current block. With 12 block, LoseBlock is called with 12 and leaves 0,
        // and with 0 block no command is issued at all.
        var currentBlock = Owner.Creature.Block;
        if (currentBlock > 0)
        {
            await CreatureCmd.LoseBlock(choiceContext, Owner.Creature, currentBlock, null);
        }

        await PowerCmd.Apply<Mlmllbnl>(
            choiceContext,
            Owner.Creature,
            ApplyAmount,
            Owner.Creature,
            this
        );

        // Mlmllbnl has already been applied at this point, so both branches below only decide
        // which of the two Mlyqfj powers the owner ends with.
        if (IsUpgraded)
        {
            // 升级版：给 Mlyqfj2
            // 先移除可能已有的旧 Mlyqfj
            var oldMlyqfj = Owner.Creature.Powers.OfType<Mlyqfj>().FirstOrDefault();
            if (oldMlyqfj != null)
            {
                // Removing the old power before the check below ensures the owner never holds
                // Mlyqfj and Mlyqfj2 together after an upgraded play.
                await PowerCmd.Remove(oldMlyqfj);
            }

            var currentMlyqfj2 = Owner.Creature.GetPowerAmount<Mlyqfj2>();
            // Applies only when the amount is zero or less, so playing the upgraded card again
            // keeps Mlyqfj2 at its single stack.
            if (currentMlyqfj2 <= 0)
            {
                await PowerCmd.Apply<Mlyqfj2>(
                    choiceContext,
                    Owner.Creature,
                    ApplyAmount,
                    Owner.Creature,
                    this
                );
            }
        }
        else
        {
            // 未升级版：如果没有 Mlyqfj2，才给 Mlyqfj
            var currentMlyqfj2 = Owner.Creature.GetPowerAmount<Mlyqfj2>();
            // Stops here so an unupgraded play never replaces an existing Mlyqfj2; the block loss
            // and the Mlmllbnl stack above still took effect.
            if (currentMlyqfj2 > 0)
            {
                return;
            }

            var currentMlyqfj = Owner.Creature.GetPowerAmount<Mlyqfj>();
            // As in the upgraded branch, a second unupgraded play leaves an existing Mlyqfj at one
            // stack.
            if (currentMlyqfj <= 0)
            {
                await PowerCmd.Apply<Mlyqfj>(
                    choiceContext,
                    Owner.Creature,
                    ApplyAmount,
                    Owner.Creature,
                    this
                );
            }
        }
    }

    protected override void OnUpgrade()
    {
    }
}
