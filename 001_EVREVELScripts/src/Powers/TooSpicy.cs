/*
 * A counter power that hurts its owner and spreads Burn. At the end of the owner's side turn it
 * deals the owner damage equal to its stacks, then clears itself. Until then, any unblocked damage
 * the owner deals to another creature applies that much Burn to the target.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.ValueProps;

namespace EVREVEL.Scripts.Powers;

[RegisterPower]
public class TooSpicy : ModPowerTemplate
{
    public override PowerType Type => PowerType.None;

    public override PowerStackType StackType => PowerStackType.Counter;

    public override PowerAssetProfile AssetProfile =>
        new("res://EVREVEL/ui/powers/too_spicy.png", "res://EVREVEL/ui/powers/too_spicy.png");

    public override async Task AfterSideTurnEnd(PlayerChoiceContext choiceContext, CombatSide side,
        IEnumerable<Creature> participants)
    {
        if (side != Owner.Side) return;

        var stacks = Amount;
        if (stacks <= 0) return;

        await CreatureCmd.Damage(choiceContext, Owner, stacks, DamageProps.card, null);

        // Amount is read again after the damage, and applying its negative removes every remaining
        // stack. With 10 stacks, the owner takes 10 damage and then receives -10.
        var currentStacks = Amount;
        if (currentStacks > 0)
        {
            await PowerCmd.Apply<TooSpicy>(choiceContext, Owner, -currentStacks, Owner, null);
        }
    }

    public override async Task AfterDamageGiven(PlayerChoiceContext choiceContext, Creature? dealer,
        DamageResult result, ValueProp props, Creature target, CardModel? cardSource)
    {
        if (dealer != Owner) return;

        if (result.UnblockedDamage <= 0) return;

        if (target == Owner) return;

        // A hit of 8 against 3 block leaves 5 unblocked damage, so the target gets 5 Burn.
        await PowerCmd.Apply<Burn>(choiceContext, target, result.UnblockedDamage, Owner, cardSource);
    }
}
