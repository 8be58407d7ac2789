/*
 * Ancient relic that, at each of its owner's turn starts, adds ManaTurnGain (3) mana and then
 * applies the Mlxhtz power to the owner. It shares the corner-label display used by the starter
 * relics. Resource changes for this owner's mana, or calls to UpdateDisplayFromPower, store the
 * new amount and raise RelicExtraIconAmountLabelsInvalidated. GetRelicExtraIconAmountLabelSpecs
 * then pairs that amount with Mlyw's maximum, or 10 when Mlyw is absent.
 */
using System;
using System.Collections.Generic;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Logging;
using MegaCrit.Sts2.Core.Nodes.Commands;
using MegaCrit.Sts2.Core.Entities.Relics;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.ValueProps;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Entities.Powers;
using STS2RitsuLib.Combat.Ui.ExtraCornerAmountLabels;
using STS2RitsuLib.Combat.SecondaryResources;

using EVREVEL.Scripts.Pools;

using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using STS2RitsuLib.Combat.StatusBarChips;
using EVREVEL.Scripts.Powers;
using static MegaCrit.Sts2.Core.Commands.PowerCmd;
using MegaCrit.Sts2.Core.Entities.Cards;

using System.Threading.Tasks;

namespace EVREVEL.Scripts.Relics;

[RegisterRelic(typeof(EvrevelRelicPool))]
public class Mfsnfzsj : ModRelicTemplate, IRelicExtraIconAmountLabelSpecsProvider, IRelicExtraIconAmountLabelsChangeSource, ISecondaryResourceHookListener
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
            // The PowerVar is read back in AfterPlayerTurnStart by the key "Mlxhtz", so that
            // lookup depends on this entry.
            return new MegaCrit.Sts2.Core.Localization.DynamicVars.DynamicVar[]
            {
                new MegaCrit.Sts2.Core.Localization.DynamicVars.DynamicVar("ManaTurnGain", 3m),
                new PowerVar<Mlxhtz>(1m)
            };
        }
    }

    public override RelicAssetProfile AssetProfile => new(
        IconPath: "res://EVREVEL/ui/relics/mfsnfzsj.png",
        IconOutlinePath: "res://EVREVEL/ui/relics/mfsnfzsj.png",
        PackedIconPath: "res://EVREVEL/ui/relics/mfsnfzsj.png"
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
    /// Only raises the event, so the top-left value is re-read from Mlyw on the next query; call it
    /// after Mlyw's maximum changes.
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
        // Other players' mana and other secondary resources leave the cached value untouched.
        if (context.Player != Owner)
            return;

        _currentDisplayMana = context.NewAmount;

        RelicExtraIconAmountLabelsInvalidated?.Invoke();
    }

    public override async System.Threading.Tasks.Task AfterPlayerTurnStart(PlayerChoiceContext choiceContext, Player player)
    {
        if (player == Owner)
        {
            Flash();
            // Unlike Mfsnfz, there is no positive check, so GainMana is called even for zero; the
            // value is truncated to an int.
            await ManaConstants.GainMana(Owner!, (int)DynamicVars["ManaTurnGain"].BaseValue);
            // Runs after the mana gain, applying 1 stack by default, with the owner's creature as
            // both target and source.
            await PowerCmd.Apply<Mlxhtz>(choiceContext, Owner!.Creature, DynamicVars["Mlxhtz"].BaseValue, Owner.Creature, null, false);
        }
    }
}
