/*
 * Ancient relic that combines the Mlxhtz power with a mana-to-block conversion. At the owner's
 * turn start it applies Mlxhtz (1 by default), then reads the live mana amount and grants that
 * much block if it is positive. It gains no mana itself. Corner labels work as in the starter
 * relics: Mlyw's maximum (10 if absent) sits top-left, and a cached amount sits bottom-right. The
 * resource hook or UpdateDisplayFromPower refreshes that amount before raising the invalidation
 * event.
 */
using System;
using System.Collections.Generic;

using MegaCrit.Sts2.Core.Entities.Relics;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization.DynamicVars;

using EVREVEL.Scripts.Pools;
using STS2RitsuLib.Combat.Ui.ExtraCornerAmountLabels;
using STS2RitsuLib.Combat.SecondaryResources;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

using MegaCrit.Sts2.Core.ValueProps;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Commands;
using EVREVEL.Scripts.Powers;
using static MegaCrit.Sts2.Core.Commands.PowerCmd;

using System.Threading.Tasks;

namespace EVREVEL.Scripts.Relics;

[RegisterRelic(typeof(EvrevelRelicPool))]
public class Mfsnfzsjfy : ModRelicTemplate, IRelicExtraIconAmountLabelSpecsProvider, IRelicExtraIconAmountLabelsChangeSource, ISecondaryResourceHookListener
{
    /// <summary>
    /// 用于在遗物右下角显示“法力值”数量
    /// </summary>
    private int _currentDisplayMana = 0;

    public override RelicRarity Rarity => RelicRarity.Ancient;

    public override bool ShowCounter => false;

    protected override IEnumerable<MegaCrit.Sts2.Core.Localization.DynamicVars.DynamicVar> CanonicalVars
    {
        get
        {
            // Only the power amount is configurable; the block always equals current mana.
            return new MegaCrit.Sts2.Core.Localization.DynamicVars.DynamicVar[]
            {
                new PowerVar<Mlxhtz>(1m)
            };
        }
    }

    public override RelicAssetProfile AssetProfile => new(
        IconPath: "res://EVREVEL/ui/relics/mfsnfzsjfy.png",
        IconOutlinePath: "res://EVREVEL/ui/relics/mfsnfzsjfy.png",
        PackedIconPath: "res://EVREVEL/ui/relics/mfsnfzsjfy.png"
    );

    public event Action? RelicExtraIconAmountLabelsInvalidated;

    public IReadOnlyList<ExtraIconAmountLabelSpec> GetRelicExtraIconAmountLabelSpecs()
    {
        var mlyw = Owner?.GetRelic<Mlyw>();
        // Falls back to 10 when the owner is null or lacks Mlyw.
        var baseMaxMana = mlyw?.MaxMana ?? 10;
        return new[]
        {
            ExtraIconAmountLabelSpec.Plain(ExtraIconAmountLabelCorner.TopLeft, baseMaxMana.ToString()),
            ExtraIconAmountLabelSpec.Plain(ExtraIconAmountLabelCorner.BottomRight, _currentDisplayMana.ToString()),
        };
    }

    /// <summary>
    /// Only raises the event; call it after Mlyw's maximum changes so the top-left label is
    /// re-read.
    /// </summary>
    public void ReloadMaxManaDisplay() => RelicExtraIconAmountLabelsInvalidated?.Invoke();
    public void UpdateDisplayFromPower(int manaAmount)
    {
        _currentDisplayMana = manaAmount;
        RelicExtraIconAmountLabelsInvalidated?.Invoke();
    }

    public async Task AfterSecondaryResourceChanged(SecondaryResourceChangeContext context)
    {
        if (context.Definition.Id != ManaConstants.FullId)
            return;

        // Only the owner's mana updates the cached value.
        if (context.Player != Owner)
            return;

        _currentDisplayMana = context.NewAmount;
        RelicExtraIconAmountLabelsInvalidated?.Invoke();
    }

    public override async System.Threading.Tasks.Task AfterPlayerTurnStart(PlayerChoiceContext choiceContext, Player player)
    {
        if (player == Owner)
        {
            // Flashes unconditionally, before either effect.
            Flash();
            // Applied first, so mana is read only after the power has been added.
            await PowerCmd.Apply<Mlxhtz>(choiceContext, Owner!.Creature, DynamicVars["Mlxhtz"].BaseValue, Owner.Creature, null, false);

            if (Owner?.Creature == null)
                return;

            // Live amount from the resource system; e.g. 5 mana yields 5 block, and the mana is
            // not spent.
            int currentMana = SecondaryResourceCmd.Get(Owner, ManaConstants.FullId);
            // Zero or negative mana skips the block.
            if (currentMana > 0)
            {
                var gainBlockAmount = new BlockVar(currentMana, ValueProp.Move);

                await CreatureCmd.GainBlock(Owner.Creature, gainBlockAmount, null, false);
            }
        }
    }
}
