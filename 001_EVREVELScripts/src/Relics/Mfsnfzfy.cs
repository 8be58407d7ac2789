/*
 * Starter relic that turns the owner's current mana into block at the start of their turn, without
 * adding any mana itself. It keeps the same two corner labels as Mfsnfz: the top-left shows Mlyw's
 * maximum (10 if absent), and the bottom-right shows a cached amount.
 * AfterSecondaryResourceChanged or UpdateDisplayFromPower refreshes that amount before raising the
 * invalidation event. At turn start it reads the live amount from SecondaryResourceCmd rather than
 * the cached display value.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using MegaCrit.Sts2.Core.Entities.Relics;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization.DynamicVars;

using EVREVEL.Scripts.Pools;
using STS2RitsuLib.Common;
using STS2RitsuLib.Combat.Ui.ExtraCornerAmountLabels;
using STS2RitsuLib.Combat.SecondaryResources;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Patching.Content;
using STS2RitsuLib.Scaffolding.Content;

using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.ValueProps;

namespace EVREVEL.Scripts.Relics;

[RegisterRelic(typeof(EvrevelRelicPool))]
[RegisterTouchOfOrobasRefinement(typeof(Mfsnfzsjfy))]
public class Mfsnfzfy : ModRelicTemplate, IRelicExtraIconAmountLabelSpecsProvider, IRelicExtraIconAmountLabelsChangeSource, ISecondaryResourceHookListener
{
    public override RelicRarity Rarity => RelicRarity.Starter;

    public override bool ShowCounter => false;

    /// <summary>
    /// 用于在遗物右下角显示“法力值”数量
    /// </summary>
    private int _currentDisplayMana = 0;

    /// <summary>
    /// No dynamic variables: the block amount comes from live mana, not from a configured value.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars => Array.Empty<DynamicVar>();

    public override RelicAssetProfile AssetProfile => new(
        IconPath: "res://EVREVEL/ui/relics/mfsnfzfy.png",
        IconOutlinePath: "res://EVREVEL/ui/relics/mfsnfzfy.png",
        PackedIconPath: "res://EVREVEL/ui/relics/mfsnfzfy.png"
    );

    public event Action? RelicExtraIconAmountLabelsInvalidated;

    public IReadOnlyList<ExtraIconAmountLabelSpec> GetRelicExtraIconAmountLabelSpecs()
    {
        var mlyw = Owner?.GetRelic<Mlyw>();
        // Defaults to 10 if there is no owner or Mlyw relic.
        var baseMaxMana = mlyw?.MaxMana ?? 10;

        return new[]
        {
            ExtraIconAmountLabelSpec.Plain(ExtraIconAmountLabelCorner.TopLeft, baseMaxMana.ToString()),
            ExtraIconAmountLabelSpec.Plain(ExtraIconAmountLabelCorner.BottomRight, _currentDisplayMana.ToString()),
        };
    }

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

        // Only the owner's mana updates this relic's display.
        if (context.Player != Owner)
            return;

        _currentDisplayMana = context.NewAmount;
        RelicExtraIconAmountLabelsInvalidated?.Invoke();
    }

    public override async System.Threading.Tasks.Task AfterPlayerTurnStart(PlayerChoiceContext choiceContext, Player player)
    {
        if (player == Owner)
        {
            // Stops early when the owner has no creature, which the block call needs as its
            // target.
            if (Owner?.Creature == null)
                return;

            // Reads the live amount, which can differ from _currentDisplayMana if no change event
            // has arrived yet.
            int currentMana = SecondaryResourceCmd.Get(Owner, ManaConstants.FullId);
            // With zero or negative mana nothing happens and the relic does not flash.
            if (currentMana > 0)
            {
                Flash();
                // E.g. 4 mana gives 4 block; the mana is not spent by this conversion.
                var gainBlockAmount = new BlockVar(currentMana, ValueProp.Move);

                await CreatureCmd.GainBlock(Owner.Creature, gainBlockAmount, null, false);
            }
        }
    }
}
