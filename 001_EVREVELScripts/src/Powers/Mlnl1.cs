using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rewards;
using EVREVEL.Scripts.Cards;
using EVREVEL.Scripts.Relics;
using STS2RitsuLib.Common;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Localization.Dynamic;
using STS2RitsuLib.Scaffolding.Godot;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Powers;

//闹钟1 One

[RegisterPower]
public class Mlnl1 : ModPowerTemplate
{
    /// <summary>
    /// Debuff with a counter; the counter alone picks which cards are added each turn.
    /// </summary>
    public override PowerType Type => PowerType.Debuff;

    public override PowerStackType StackType => PowerStackType.Counter;

    public override PowerAssetProfile AssetProfile => new(
        "res://EVREVEL/ui/powers/mlnl1.png",
        "res://EVREVEL/ui/powers/mlnl1.png");

    /// <summary>
    /// Fires for every power change in combat, so the identity check limits the relic update to
    /// this instance.
    /// </summary>
    public override async Task AfterPowerAmountChanged(
        PlayerChoiceContext choiceContext,
        PowerModel power,
        decimal amount,
        Creature? applier,
        CardModel? cardSource)
    {
        // Only react when this specific power instance changes
        if (power == this)
        {
            var player = Owner.Player;
            if (player != null)
            {
                // Update the relic display with the new amount
                var mlyw = player.GetRelic<Mlyw>();
                if (mlyw != null)
                {
                    // The relic display mirrors the current total Amount, not the change passed in
                    // as amount.
                    mlyw.UpdateMlnl1Counter(Amount);
                }
            }
        }
        
        // Return completed task
        await Task.CompletedTask;
    }

    public override async Task AfterPlayerTurnStart(
        PlayerChoiceContext choiceContext,
        Player player)
    {
        if (player != Owner.Player)
        {
            return;
        }

        // Read once so that cards added below cannot change which branch runs this turn.
        var amount = Amount;
        
        // Check from highest to lowest; only the highest matching layer adds its cards
        
        if (amount >= 9)
        {
            // 9+: ExhaustCurseCard to hand, Mlcs01 shuffled into draw pile
            await CardPileCmd.AddToCombatAndPreview<ExhaustCurseCard>([Owner], PileType.Hand, 1, Owner.Player);
            // Every branch from 1 up also shuffles one Mlcs01 into the draw pile at a random
            // position, so the draw pile grows by one each turn.
            await CardPileCmd.AddToCombatAndPreview<Mlcs01>([Owner], PileType.Draw, 1, Owner.Player, CardPilePosition.Random);
        }
        else if (amount >= 8)
        {
            // 8: Mlcs07 to hand, Mlcs01 shuffled into draw pile
            await CardPileCmd.AddToCombatAndPreview<Mlcs07>([Owner], PileType.Hand, 1, Owner.Player);
            await CardPileCmd.AddToCombatAndPreview<Mlcs01>([Owner], PileType.Draw, 1, Owner.Player, CardPilePosition.Random);
        }
        else if (amount >= 7)
        {
            // 7: Mlcs06 to hand, Mlcs01 shuffled into draw pile
            await CardPileCmd.AddToCombatAndPreview<Mlcs06>([Owner], PileType.Hand, 1, Owner.Player);
            await CardPileCmd.AddToCombatAndPreview<Mlcs01>([Owner], PileType.Draw, 1, Owner.Player, CardPilePosition.Random);
        }
        else if (amount >= 6)
        {
            // 6: Mlcs05 to hand, Mlcs01 shuffled into draw pile
            await CardPileCmd.AddToCombatAndPreview<Mlcs05>([Owner], PileType.Hand, 1, Owner.Player);
            await CardPileCmd.AddToCombatAndPreview<Mlcs01>([Owner], PileType.Draw, 1, Owner.Player, CardPilePosition.Random);
        }
        else if (amount >= 5)
        {
            // 5: Mlcs04 to hand, Mlcs01 shuffled into draw pile
            await CardPileCmd.AddToCombatAndPreview<Mlcs04>([Owner], PileType.Hand, 1, Owner.Player);
            // Each stack level from 3 to 9 maps to the next higher Mlcs card in hand; e.g. 5
            // stacks gives Mlcs04.
            await CardPileCmd.AddToCombatAndPreview<Mlcs01>([Owner], PileType.Draw, 1, Owner.Player, CardPilePosition.Random);
        }
        else if (amount >= 4)
        {
            // 4: Mlcs03 to hand, Mlcs01 shuffled into draw pile
            await CardPileCmd.AddToCombatAndPreview<Mlcs03>([Owner], PileType.Hand, 1, Owner.Player);
            await CardPileCmd.AddToCombatAndPreview<Mlcs01>([Owner], PileType.Draw, 1, Owner.Player, CardPilePosition.Random);
        }
        else if (amount >= 3)
        {
            // 3: Mlcs02 to hand, Mlcs01 shuffled into draw pile
            await CardPileCmd.AddToCombatAndPreview<Mlcs02>([Owner], PileType.Hand, 1, Owner.Player);
            await CardPileCmd.AddToCombatAndPreview<Mlcs01>([Owner], PileType.Draw, 1, Owner.Player, CardPilePosition.Random);
        }
        else if (amount >= 2)
        {
            // 2: Mlcs01 to hand, Mlcs01 shuffled into draw pile
            await CardPileCmd.AddToCombatAndPreview<Mlcs01>([Owner], PileType.Hand, 1, Owner.Player);
            // At exactly 2 stacks the hand card is itself Mlcs01, so two copies enter play that
            // turn.
            await CardPileCmd.AddToCombatAndPreview<Mlcs01>([Owner], PileType.Draw, 1, Owner.Player, CardPilePosition.Random);
        }
        else if (amount >= 1)
        {
            // 1: Mlcs01 shuffled into draw pile
            await CardPileCmd.AddToCombatAndPreview<Mlcs01>([Owner], PileType.Draw, 1, Owner.Player, CardPilePosition.Random);
        }
    }
}
