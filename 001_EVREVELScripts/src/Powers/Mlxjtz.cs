/*
 * Each hit on the owner that deals unblocked damage uses up one stack. The hit raises Max HP by 3
 * percent, rounded down, and grants 8 Vigor; both are doubled while the owner has Mlmllbnl. Any
 * stacks left are cleared at the start of the owner's player's turn.
 */
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Logging;
using MegaCrit.Sts2.Core.ValueProps;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.Entities.Players;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using MegaCrit.Sts2.Core.Models;
using System;
using System.Threading.Tasks;
using EVREVEL.Scripts.Cards;

namespace EVREVEL.Scripts.Powers;

[RegisterPower]
public class Mlxjtz : ModPowerTemplate
{
    public override PowerType Type => PowerType.Buff;
    public override PowerStackType StackType => PowerStackType.Counter;

    public override PowerAssetProfile AssetProfile =>
        new("res://EVREVEL/ui/powers/mlxjtz.png",
            "res://EVREVEL/ui/powers/mlxjtz.png");
    
    private bool HasMlmllbnl()
    {
        return Owner?.HasPower<Mlmllbnl>() ?? false;
    }
    
    public override async Task AfterDamageReceived(
        PlayerChoiceContext choiceContext,
        Creature target,
        DamageResult result,
        ValueProp props,
        Creature? dealer,
        CardModel? cardSource)
    {
        if (target != Owner) return;
        if (result.UnblockedDamage <= 0) return;

        int currentStacks = Amount;
        if (currentStacks <= 0) return;

        int multiplier = HasMlmllbnl() ? 2 : 1;

        // The decimal product is truncated by the int cast. MaxHp 80 gives 2.4, so 2, or 4.8, so
        // 4, with Mlmllbnl. Below MaxHp 34 without the doubling the gain is 0, so it is skipped.
        int maxHpIncrease = (int)(Owner.MaxHp * 0.03m * multiplier);
        if (maxHpIncrease > 0)
        {
            await CreatureCmd.GainMaxHp(Owner, maxHpIncrease);
        }

        int vigorAmount = 8 * multiplier;
        if (vigorAmount > 0)
        {
            await PowerCmd.Apply<VigorPower>(choiceContext, Owner, vigorAmount, Owner, cardSource);
        }

        // One stack is used per qualifying hit, so 3 stacks cover up to 3 damaging hits before the
        // next turn start.
        await PowerCmd.Apply<Mlxjtz>(choiceContext, Owner, -1, Owner, cardSource);
    }

    public override async Task AfterPlayerTurnStart(PlayerChoiceContext choiceContext, Player player)
    {
        if (player != Owner.Player) return;

        int currentStacks = Amount;
        if (currentStacks > 0)
        {
            // Applying the negative of the current amount brings it to zero, so unused stacks
            // never carry into the new turn.
            await PowerCmd.Apply<Mlxjtz>(choiceContext, Owner, -currentStacks, Owner, null);
        }
    }
}
