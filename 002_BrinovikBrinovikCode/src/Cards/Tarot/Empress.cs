/*
 * A tarot card that exhausts every Status card the owner has anywhere in combat that is not
 * already exhausted. It then removes itself from combat. GetStatuses does the filtering, and
 * OnPlay exhausts the cards one at a time.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using Brinovik.BrinovikCode.Extensions;
using Brinovik.BrinovikCode.Powers;

namespace Brinovik.BrinovikCode.Cards.Tarot;

public class Empress : TarotCard
{
    public Empress()
        : base(0, CardType.Skill, CardRarity.Tarot, TargetType.Self)
    {
    }

    public override string PortraitPath => CardPortrait("Empress.png");
    public override int MaxUpgradeLevel => 0;

    public override IEnumerable<CardKeyword> CanonicalKeywords => new List<CardKeyword>
    {
        BrinovikKeyword.VirtualImage
    };

    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new CalculationBaseVar(0m)
        , new CalculationExtraVar(1m)
    ];

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // The query is lazy, and each exhaust moves a card out of its pile. Materialising the list
        // first keeps the iteration stable.
        var statuses = GetStatuses(Owner).ToList();

        foreach (var card in statuses)
        {
            await CardCmd.Exhaust(choiceContext, card);
        }

        await CardPileCmd.RemoveFromCombat(this);
    }

    /// <summary>
    /// Scans all of the owner's combat cards across every pile. Status cards already in the exhaust
    /// pile are skipped so they are not exhausted twice.
    /// </summary>
    private static IEnumerable<CardModel> GetStatuses(Player owner)
    {
        return  owner.PlayerCombatState.AllCards
            .Where(c => c.Type == CardType.Status && c.Pile.Type != PileType.Exhaust);
    }
}
