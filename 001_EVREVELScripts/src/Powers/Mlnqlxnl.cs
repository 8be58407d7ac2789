using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.CardSelection;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.CommonUi;
using MegaCrit.Sts2.Core.Nodes.Rewards;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.Entities.Players;
using EVREVEL.Scripts.Cards;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Powers;

[RegisterPower]
public class Mlnqlxnl : ModPowerTemplate
{
    public override PowerType Type => PowerType.Buff;

    public override PowerStackType StackType => PowerStackType.Single;

    public override PowerAssetProfile AssetProfile => new(
        "res://EVREVEL/ui/powers/mlnqlxnl.png",
        "res://EVREVEL/ui/powers/mlnqlxnl.png");

    /// <summary>
    /// No extra hover tips are shown for this power.
    /// </summary>
    protected override IEnumerable<IHoverTip> AdditionalHoverTips => new IHoverTip[0];

    /// <summary>
    /// Null and status, curse or quest cards are never offered for the swap.
    /// </summary>
    private static bool IsTransformableCard(CardModel? card)
    {
        if (card == null) return false;
        if (card.Type == CardType.Status || card.Type == CardType.Curse || card.Type == CardType.Quest)
            return false;  // Exclude status, curse and quest cards
        return true;
    }

    public override async Task AfterPlayerTurnStart(
        PlayerChoiceContext choiceContext,
        Player player)
    {
        if (player != Owner.Player)
        {
            return;
        }

        // Get all cards in hand (using MegaCrit API)
        var handPile = PileType.Hand.GetPile(player);
        // The same filter is reused in the selector so the prompt cannot offer a card this check
        // rejects.
        var candidates = handPile.Cards.Where(IsTransformableCard).ToList();
        
        // Check if there are any candidates
        if (candidates.Count == 0)
        {
            // With nothing eligible the turn passes without the flash or an empty selection
            // prompt.
            return; // No valid cards to transform
        }

        // Now show the flash animation after we know we have cards to select
        Flash();

        // A minimum of 0 lets the player skip the swap; the maximum of 1 allows one card per turn.
        var prefs = new CardSelectorPrefs(
            new LocString("powers", "MLNQL_SELECT_TITLE"),
            0,  // minSelect: 0 means select can be cancelled
            1); // maxSelect: only 1 card

        var selectedCards = (await CardSelectCmd.FromHand(
            choiceContext,
            player,
            prefs,
            card => IsTransformableCard(card),
            this)).ToList();

        if (selectedCards.Count == 0)
        {
            return; // No card selected, transformation cancelled
        }

        // Transform each selected card into Cszz
        foreach (var selected in selectedCards)
        {
            // A fresh Cszz is created for each selection so no card instance is shared between
            // transforms.
            var targetCard = CombatState!.CreateCard<Cszz>(player);

            // The selected card is replaced in place rather than discarded and a new one added.
            await CardCmd.Transform(selected, targetCard, CardPreviewStyle.HorizontalLayout);
        }
    }
}
