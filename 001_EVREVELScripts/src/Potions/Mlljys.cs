/*
 * Automatic common potion that lowers two separate counters on the target player by 2 each, never
 * below 1. The first is the Mlyw relic's displayed counter, which is rewritten through
 * UpdateMlnl1Counter. The second is the Mlnl1 power stack on the creature, which is reduced by
 * applying a negative amount.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Entities.Potions;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.Entities.Creatures;
using STS2RitsuLib.Interop.AutoRegistration;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Relics;
using MegaCrit.Sts2.Core.Localization.DynamicVars;

using System.Threading.Tasks;
using STS2RitsuLib.Scaffolding.Content;
namespace EVREVEL.Scripts.Potions;

[RegisterPotion(typeof(EvrevelPotionPool))]
public class Mlljys : ModPotionTemplate
{
    private const int ReduceAmount = 2;
    private const int MinAmount = 1;

    public override PotionRarity Rarity => PotionRarity.Common;

    public override PotionUsage Usage => PotionUsage.Automatic;

    public override TargetType TargetType => TargetType.AnyPlayer;

    public override PotionAssetProfile AssetProfile =>
        new("res://EVREVEL/ui/potions/mlljys.png",
            "res://EVREVEL/ui/potions/mlljys.png");

    protected override IEnumerable<DynamicVar> CanonicalVars => [];

    protected override async Task OnUse(PlayerChoiceContext choiceContext, Creature? target)
    {
        if (target == null) return;

        Player? targetPlayer = target.Player;
        if (targetPlayer == null) return;

        Mlyw? relic = targetPlayer.GetRelic<Mlyw>();
        if (relic != null)
        {
            int currentCounter = relic.DisplayAmount;
            // Worked example: a counter of 2 becomes 0 here, which the check below clamps up to
            // MinAmount 1.
            int newCounter = currentCounter - ReduceAmount;

            if (newCounter < MinAmount)
            {
                newCounter = MinAmount;
            }

            relic.UpdateMlnl1Counter(newCounter);
        }

        Creature creature = target;

        int currentMlnl1 = creature.GetPowerAmount<Mlnl1>();

        // A stack already at 1 or below is left alone, so the power is never pushed under the
        // floor.
        if (currentMlnl1 > MinAmount)
        {
            // Only the part above the floor is removed: a stack of 2 gives min(2, 1) = 1 and ends
            // at 1, while a stack of 5 gives 2 and ends at 3.
            int toReduce = Math.Min(ReduceAmount, currentMlnl1 - MinAmount);
            if (toReduce > 0)
            {
                // The creature is its own source here, unlike the owner-sourced powers in the
                // other potions.
                await PowerCmd.Apply<Mlnl1>(choiceContext, creature, -toReduce, creature, null);
            }
        }
    }
}
