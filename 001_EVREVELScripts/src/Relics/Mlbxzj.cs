/*
 * Uncommon relic built around the Mlcsyq2 card. At each of the owner's turn starts it makes every
 * Mlcsyq2 in the hand, draw pile and discard pile free for the rest of combat. Any copy the owner
 * draws is also set to cost 0 until it is played or the turn ends. Each time the owner plays one,
 * the owner's Mlyq power loses one stack if it has any. All three hooks ignore cards and players
 * other than the owner.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Entities.Relics;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Cards.Holders;

using EVREVEL.Scripts.Cards;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Pools;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Relics;

[RegisterRelic(typeof(EvrevelRelicPool))]
public class Mlbxzj : ModRelicTemplate
{
    public override RelicRarity Rarity => RelicRarity.Uncommon;

    protected override IEnumerable<DynamicVar> CanonicalVars => [];

    public override RelicAssetProfile AssetProfile => new(
        IconPath: "res://EVREVEL/ui/relics/mlbxzj.png",
        IconOutlinePath: "res://EVREVEL/ui/relics/mlbxzj.png",
        PackedIconPath: "res://EVREVEL/ui/relics/mlbxzj.png"
    );

    public override async Task AfterCardPlayed(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        if (cardPlay.Card.Owner != Owner)
            return;

        // Only Mlcsyq2 plays affect Mlyq; other cards the owner plays do nothing here.
        if (cardPlay.Card is Mlcsyq2)
        {
            int mlyqAmount = Owner.Creature.GetPowerAmount<Mlyq>();
            // Acts only while stacks are positive, so this hook never pushes Mlyq below zero; e.g.
            // 3 stacks become 2.
            if (mlyqAmount > 0)
            {
                Flash();
                await PowerCmd.Apply<Mlyq>(
                    choiceContext,
                    Owner.Creature,
                    -1,
                    Owner.Creature,
                    null
                );
            }
        }
    }

    public override async Task AfterCardDrawn(PlayerChoiceContext choiceContext, CardModel card, bool fromHandDraw)
    {
        if (card.Owner != Owner)
            return;

        if (card is Mlcsyq2)
        {
            // Covers copies drawn before the next turn-start sweep has marked them.
            card.EnergyCost.SetThisTurnOrUntilPlayed(0);
            Flash();
        }
        await Task.CompletedTask;
    }

    public override async Task AfterPlayerTurnStart(PlayerChoiceContext choiceContext, Player player)
    {
        if (player != Owner)
            return;

        IReadOnlyList<CardModel> handCards = PileType.Hand.GetPile(player).Cards;
        IReadOnlyList<CardModel> drawCards = PileType.Draw.GetPile(player).Cards;
        IReadOnlyList<CardModel> discardCards = PileType.Discard.GetPile(player).Cards;

        // Exhaust and other piles are not searched; the list is built before any card is modified.
        var allCards = handCards
            .Concat(drawCards)
            .Concat(discardCards)
            .Where(c => c is Mlcsyq2)
            .ToList();
        
        foreach (var card in allCards)
        {
            if (card is Mlcsyq2)
            {
                card.SetToFreeThisCombat();
            }
        }

        // One flash per turn however many copies were found, and none if there were none.
        if (allCards.Count > 0)
        {
            Flash();
        }
    }
}
