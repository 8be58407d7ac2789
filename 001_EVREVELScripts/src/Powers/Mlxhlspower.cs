/*
 * While the owner holds this power, each card-sourced hit by the owner that deals unblocked damage
 * applies Mllxnl equal to Amount to the target. The power is removed at the start of the owner's
 * player's next turn.
 */
using Godot;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Logging;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.ValueProps;
using MegaCrit.Sts2.Core.Entities.Players;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using MegaCrit.Sts2.Core.Commands;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EVREVEL.Scripts.Powers;

[RegisterPower]
public class Mlxhlspower : ModPowerTemplate
{
    public override PowerType Type => PowerType.Buff;
    public override PowerStackType StackType => PowerStackType.Counter;

    public override PowerAssetProfile AssetProfile =>
        new("res://EVREVEL/ui/powers/mlxhlspower.png",
            "res://EVREVEL/ui/powers/mlxhlspower.png");
    
    public override async Task AfterDamageGiven(
        PlayerChoiceContext choiceContext,
        Creature dealer,
        DamageResult result,
        ValueProp props,
        Creature? target,
        CardModel? cardSource)
    {
        if (dealer != Owner) return;
        // Fully blocked hits and damage without a source card add nothing. Example: with Amount 3,
        // a card dealing 5 unblocked damage applies 3 Mllxnl.
        if (result.UnblockedDamage <= 0) return;
        if (cardSource == null) return;

        int stacks = Amount;
        if (stacks <= 0) return;

        await PowerCmd.Apply<Mllxnl>(
            choiceContext,
            target!,
            stacks,
            Owner,
            cardSource
        );
    }

    
    public override async Task AfterPlayerTurnStart(PlayerChoiceContext choiceContext, Player player)
    {
        // Only the owner's own turn start removes the power; other players' turn starts leave it
        // in place.
        if (player != Owner.Player) return;

        await PowerCmd.Remove(this);
    }
}
