/*
 * A one-cost uncommon skill that first returns cards from the exhaust pile to hand and then puts
 * cards from hand on top of the draw pile. Both counts are named dynamic variables that start at
 * one, and upgrading raises only GetCards. The exhaust step is skipped when no eligible card
 * remains there. The hand step runs on every play.
 */
using System.Runtime.CompilerServices;
using BaseLib.Abstracts;
using BaseLib.Utils;
using MegaCrit.Sts2.Core.CardSelection;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Nodes.CommonUi;
using IEnumerable = System.Collections.IEnumerable;

namespace Brinovik.BrinovikCode.Cards.Uncommon;

public class Seeds_And_Mechanisms() : BrinovikCard(1, CardType.Skill, CardRarity.Uncommon, TargetType.Self)
{
    public override string PortraitPath => CardPortrait("SeedsAndMechanisms.png");

    protected override IEnumerable<DynamicVar> CanonicalVars => [
        new DynamicVar("PutBack", 1m),
        new DynamicVar("GetCards", 1m)
    ];

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        int count = DynamicVars["GetCards"].IntValue;

        // Step 1: If the exhaust pile holds other cards, choose some to put into hand
        var exhaustPile = PileType.Exhaust.GetPile(Owner);
        // Any card whose Id equals this card's Id is excluded from the choices.
        var eligibleCards = exhaustPile.Cards.Where(c => c.Id != Id).ToList();
        if (eligibleCards.Count > 0)
        {
            // Caps the request at what is available. With GetCards at 2 and one eligible card, the
            // grid asks for one.
            int pickCount = Math.Min(count, eligibleCards.Count);
            var prefs = new CardSelectorPrefs(SelectionScreenPrompt, pickCount);
            var selected = await CardSelectCmd.FromSimpleGrid(choiceContext, eligibleCards, Owner, prefs);
            foreach (var card in selected)
            {
                await CardPileCmd.Add(card, PileType.Hand);
            }
        }

        // Step 2: Choose cards from hand to put on top of draw pile
        var handPrefs = new CardSelectorPrefs(SelectionScreenPrompt, DynamicVars["PutBack"].IntValue);
        var selectedFromHand = await CardSelectCmd.FromHand(choiceContext, Owner, handPrefs, null, this);
        // The hand cards chosen here go on top of the draw pile, so they are the next ones drawn.
        // This runs after step 1, so a card just taken from the exhaust pile can be put back at
        // once.
        await CardPileCmd.Add(selectedFromHand, PileType.Draw, CardPilePosition.Top);
    }

    protected override void OnUpgrade()
    {
        // PutBack stays at 1 on upgrade.
        DynamicVars["GetCards"].UpgradeValueBy(1m);

    }
}
