/*
 * Starter relic that adds a fixed amount of mana at the start of its owner's turn and shows mana
 * in two corners of its icon. AfterPlayerTurnStart reads ManaTurnGain (3) and calls
 * ManaConstants.GainMana. Mana changes reported through AfterSecondaryResourceChanged, or pushed
 * in through UpdateDisplayFromPower, overwrite the cached display amount and raise
 * RelicExtraIconAmountLabelsInvalidated. GetRelicExtraIconAmountLabelSpecs then pairs that cached
 * amount with the maximum taken from the owner's Mlyw relic.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.Entities.Relics;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Logging;
using MegaCrit.Sts2.Core.Nodes.Commands;
using MegaCrit.Sts2.Core.Nodes.Cards.Holders;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.Pools;
using STS2RitsuLib.Common;
using STS2RitsuLib.Combat.Ui.ExtraCornerAmountLabels;
using STS2RitsuLib.Combat.SecondaryResources;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Patching.Content;
using STS2RitsuLib.Scaffolding.Content;
using static MegaCrit.Sts2.Core.Entities.Cards.CardKeyword;

namespace EVREVEL.Scripts.Relics;

[RegisterRelic(typeof(EvrevelRelicPool))]
[RegisterTouchOfOrobasRefinement(typeof(Mfsnfzsj))]
public class Mfsnfz : ModRelicTemplate, IRelicExtraIconAmountLabelSpecsProvider, IRelicExtraIconAmountLabelsChangeSource, ISecondaryResourceHookListener
{
    public override RelicRarity Rarity => RelicRarity.Starter;

    /// <summary>
    /// The built-in counter is hidden; the corner labels from GetRelicExtraIconAmountLabelSpecs
    /// carry the numbers instead.
    /// </summary>
    public override bool ShowCounter => false;

    /// <summary>
    /// 用于在遗物右下角显示“法力值”数量
    /// </summary>
    private int _currentDisplayMana = 0;

    protected override IEnumerable<DynamicVar> CanonicalVars
    {
        get
        {
            return new DynamicVar[]
            {
                new DynamicVar("ManaTurnGain", 3m),
            };
        }
    }

    public override RelicAssetProfile AssetProfile => new(
        IconPath: "res://EVREVEL/ui/relics/mfsnfz.png",
        IconOutlinePath: "res://EVREVEL/ui/relics/mfsnfz.png",
        PackedIconPath: "res://EVREVEL/ui/relics/mfsnfz.png"
    );

    /// <summary>
    /// Raised after the cached amount changes or on ReloadMaxManaDisplay, signalling that the label
    /// specs are stale.
    /// </summary>
    public event Action? RelicExtraIconAmountLabelsInvalidated;

    public IReadOnlyList<ExtraIconAmountLabelSpec> GetRelicExtraIconAmountLabelSpecs()
    {
        var mlyw = Owner?.GetRelic<Mlyw>();
        // Falls back to 10 when the owner is null or has no Mlyw relic.
        var baseMaxMana = mlyw?.MaxMana ?? 10;

        // The bottom-right value reads 0 until the first mana change event or
        // UpdateDisplayFromPower call.
        return new[]
        {
            ExtraIconAmountLabelSpec.Plain(ExtraIconAmountLabelCorner.TopLeft, baseMaxMana.ToString()),
            ExtraIconAmountLabelSpec.Plain(ExtraIconAmountLabelCorner.BottomRight, _currentDisplayMana.ToString()),
        };
    }

    /// <summary>
    /// Only raises the event; the top-left value is re-read from Mlyw on the next spec query, so
    /// this must be called after Mlyw's MaxMana changes.
    /// </summary>
    public void ReloadMaxManaDisplay() => RelicExtraIconAmountLabelsInvalidated?.Invoke();

    /// <summary>
    /// Lets other code push a mana value directly, without the resource id and owner checks of the
    /// hook below.
    /// </summary>
    public void UpdateDisplayFromPower(int manaAmount)
    {
        _currentDisplayMana = manaAmount;
        RelicExtraIconAmountLabelsInvalidated?.Invoke();
    }

    public async Task AfterSecondaryResourceChanged(SecondaryResourceChangeContext context)
    {
        // Other secondary resources and other players' mana are ignored, so each copy tracks only
        // its own owner.
        if (context.Definition.Id != ManaConstants.FullId)
            return;

        if (context.Player != Owner)
            return;

        _currentDisplayMana = context.NewAmount;
        RelicExtraIconAmountLabelsInvalidated?.Invoke();
    }

    public override async Task AfterPlayerTurnStart(PlayerChoiceContext choiceContext, Player player)
    {
        if (player == Owner)
        {
            Flash();
            // The decimal is truncated toward zero when cast, e.g. 3.9 would give 3.
            int addAmount = (int)DynamicVars["ManaTurnGain"].BaseValue;
            // The relic flashes even when the gain is zero or negative; only the mana call is
            // skipped.
            if (addAmount > 0)
            {
                await ManaConstants.GainMana(Owner!, addAmount);
            }
        }
    }
}
