/*
 * At the start of the owner's player's turn, stacks of this debuff turn into cards added to the
 * hand. A Mlmllb is added from 5 stacks. A higher tier adds a Mlcsyq2 or Mlcsyq1, or uses up a
 * Mlgcjz stack instead. Holding the Mlcqmy relic raises the higher-tier thresholds. Separately,
 * any change in Amount that crosses 7 refreshes the owner's idle display through
 * EvrevelCharacter.RefreshIdle.
 */
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Powers;
using EVREVEL.Scripts.Cards;
using EVREVEL.Scripts.Relics;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using System;
using System.Linq;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Entities.Creatures;

namespace EVREVEL.Scripts.Powers;

[RegisterPower]
public class Mlyq : ModPowerTemplate
{
    public override PowerType Type => PowerType.Debuff;
    public override PowerStackType StackType => PowerStackType.Counter;

    public override PowerAssetProfile AssetProfile =>
        new("res://EVREVEL/ui/powers/mlyq.png",
            "res://EVREVEL/ui/powers/mlyq.png");

    public override async Task AfterPowerAmountChanged(
        PlayerChoiceContext choiceContext,
        PowerModel power,
        decimal amount,
        Creature? applier,
        CardModel? cardSource)
    {
        if (power == this && Owner != null)
        {
            // The amount argument is the change just made, so subtracting it rebuilds the previous
            // total. Going from 5 to 8 with a change of 3 gives before 5 and after 8, which
            // crosses 7 and refreshes the idle display. Going from 8 to 9 does not. This threshold
            // stays 7 whether or not Mlcqmy is held.
            int before = (int)(Amount - amount);
            int after = Amount;
            if ((before < 7 && after >= 7) || (before >= 7 && after < 7))
            {
                EvrevelCharacter.RefreshIdle(Owner);
            }
        }
    }

    public override async Task AfterPlayerTurnStart(
        PlayerChoiceContext choiceContext,
        Player player)
    {
        if (player != Owner.Player) return;

        int amount = Amount;
        
        // With Mlcqmy the tier thresholds 7, 11 and 12 become 14, 23 and 24; the Mlmllb threshold
        // of 5 is the same either way.
        var relic = player.GetRelic<Mlcqmy>();
        bool hasRelic = relic != null;
        
        int thresholdMlmllb = 5;
        int thresholdCsyq2Low = hasRelic ? 14 : 7;
        int thresholdCsyq2High = hasRelic ? 23 : 11;
        int thresholdCsyq1 = hasRelic ? 24 : 12;
        
        bool shouldGiveCard = amount >= thresholdMlmllb;

        if (!shouldGiveCard) return;

        var ownerPlayer = Owner.Player;
        if (ownerPlayer == null) return;
        
        // Each Mlgcjz stack can take the place of one higher-tier card; see the branch below.
        int mlgcjzAmount = Owner.GetPowerAmount<Mlgcjz>();
        bool hasMlgcjz = mlgcjzAmount >= 1;
        
        bool hasMlyqfj = Owner.HasPower<Mlyqfj>() || Owner.HasPower<Mlyqfj2>();
        
        var relicMlbxzj = player.GetRelic<Mlbxzj>();
        bool hasRelicMlbxzj = relicMlbxzj != null;

        // The hand size is taken before any card is added, so skipping that many cards later finds
        // every card added in this step, including the Mlmllb; the type test picks out only
        // Mlcsyq2.
        int handCountBefore = PileType.Hand.GetPile(ownerPlayer).Cards.Count;

        // Holding Mlyqfj or Mlyqfj2 stops the Mlmllb, but the tiers below still apply.
        if (amount >= thresholdMlmllb && !hasMlyqfj)
        {
            await CardPileCmd.AddToCombatAndPreview<Mlmllb>(
                new[] { Owner },
                PileType.Hand,
                1,
                ownerPlayer
            );
        }

        // Without the relic, 9 stacks give Mlmllb and then Mlcsyq2, since 9 is at most 11. If
        // Mlgcjz is held, one Mlgcjz stack is removed instead of adding a tier card. From 12
        // stacks Mlcsyq1 is added. With the relic, 14 to 23 give Mlcsyq2, 24 and up give Mlcsyq1,
        // and 5 to 13 give only Mlmllb.
        if (amount >= thresholdCsyq2Low)
        {
            if (hasMlgcjz)
            {
                await PowerCmd.Apply<Mlgcjz>(
                    choiceContext,
                    Owner,
                    -1,
                    Owner,
                    null
                );
            }
            else if (amount >= thresholdCsyq1)
            {
                await CardPileCmd.AddToCombatAndPreview<Mlcsyq1>(
                    new[] { Owner },
                    PileType.Hand,
                    1,
                    ownerPlayer
                );
            }
            else if (amount <= thresholdCsyq2High)
            {
                await CardPileCmd.AddToCombatAndPreview<Mlcsyq2>(
                    new[] { Owner },
                    PileType.Hand,
                    1,
                    ownerPlayer
                );

                // With Mlbxzj, each newly added Mlcsyq2 costs 0 for this turn or until it is
                // played.
                if (hasRelicMlbxzj)
                {
                    var handCards = PileType.Hand.GetPile(ownerPlayer).Cards;
                    var newCards = handCards.Skip(handCountBefore).ToList();
                    foreach (var card in newCards)
                    {
                        if (card is Mlcsyq2 mlcsyq2)
                        {
                            mlcsyq2.EnergyCost.SetThisTurnOrUntilPlayed(0);
                        }
                    }
                }
            }
        }
    }
}
