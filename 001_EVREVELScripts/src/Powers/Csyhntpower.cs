/*
 * Defines a stacking buff that fires whenever its owner applies a positive amount of Mlyq. It puts
 * Mlmd on one random hittable enemy, equal to the owner's total Mlyq times this power's stacks.
 */
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Merchant;
using MegaCrit.Sts2.Core.Entities.Multiplayer;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.Entities.Relics;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Rewards;
using MegaCrit.Sts2.Core.Nodes.Vfx.Backgrounds.Sky;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Powers;

[RegisterPower]
public class Csyhntpower : ModPowerTemplate
{
    public override PowerType Type => PowerType.Buff;
    public override PowerStackType StackType => PowerStackType.Counter;
    public override PowerAssetProfile AssetProfile => new("res://EVREVEL/ui/powers/csyhntpower.png", "res://EVREVEL/ui/powers/csyhntpower.png");

    public override async Task AfterPowerAmountChanged(PlayerChoiceContext choiceContext, PowerModel power, decimal amount, Creature? applier, CardModel? cardSource)
    {
        // The check covers the Mlyq type and the applier, not which creature holds the Mlyq. The
        // size of this change plays no part in the result.
        if (amount <= decimal.Zero || applier != Owner || power is not Mlyq) return;

        var ownerPlayer = Owner.Player;
        if (ownerPlayer == null) return;

        var enemies = CombatState.HittableEnemies.ToList();
        if (enemies.Count == 0) return;

        var currentMlyq = Owner.GetPowerAmount<Mlyq>();
        var powerStacks = Amount;
        // Example: the owner now has 6 Mlyq and this power has 2 stacks, so 12 Mlmd is applied.
        var mlmdAmount = currentMlyq * powerStacks;
        if (mlmdAmount <= 0) return;

        Flash();
        // The target is picked with the combat targets random stream from enemies that can be hit
        // right now.
        var target = ownerPlayer.RunState.Rng.CombatTargets.NextItem(enemies);
        if (target == null) return;
        await PowerCmd.Apply<Mlmd>(choiceContext, target, mlmdAmount, Owner, cardSource);
    }
}
