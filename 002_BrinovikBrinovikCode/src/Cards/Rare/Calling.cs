/*
 * Skill card that lets the player pick one card from the exhaust pile, which is then played
 * automatically for free this turn. It filters out Unplayable cards and shows the rest in a
 * single-pick grid. It stops early if the filtered list is empty or the selection returns nothing.
 */
using System.Linq;
using MegaCrit.Sts2.Core.CardSelection;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization.DynamicVars;

namespace Brinovik.BrinovikCode.Cards.Rare;
public class Calling : BrinovikCard
{
    // 能量消耗，卡牌类型，稀有度，目标类型
    public Calling() : base(1, CardType.Skill, CardRarity.Rare, TargetType.Self)
    {}
    public override string PortraitPath => CardPortrait("Calling.png");
    
    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        var exhaustPile = PileType.Exhaust.GetPile(Owner);
        var playableCards = exhaustPile.Cards
            .Where(c => !c.Keywords.Contains(CardKeyword.Unplayable))
            .ToList();
        if (playableCards.Count == 0) return;

        var prefs = new CardSelectorPrefs(SelectionScreenPrompt, 1);
        var selected = (await CardSelectCmd.FromSimpleGrid(choiceContext, playableCards, Owner, prefs)).FirstOrDefault();
        if (selected == null) return;

        // The card is marked free before AutoPlay so that the replayed card's own energy cost is
        // waived this turn.
        selected.SetToFreeThisTurn();
        await CardCmd.AutoPlay(choiceContext, selected, null, AutoPlayType.Default, false, false);
    }

    protected override void OnUpgrade()
    { base.EnergyCost.UpgradeBy(-1);
    }
}
