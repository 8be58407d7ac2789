/*
 * A zero-cost token attack that hits one enemy for 33. It then moves every card in the owner's
 * exhaust pile back to the draw pile and removes itself from combat.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using Brinovik.BrinovikCode.Extensions;

namespace Brinovik.BrinovikCode.Cards.Token;

public class Help_Call : BrinovikTokenCard
{
    public Help_Call()
        : base(0, CardType.Attack, CardRarity.Token, TargetType.AnyEnemy)
    {
    }

    public override string PortraitPath => BrinovikCard.CardPortrait("HelpCall.png");

    public override int MaxUpgradeLevel => 0;

    public override IEnumerable<CardKeyword> CanonicalKeywords => new[]
    {
        BrinovikKeyword.VirtualImage,
        CardKeyword.Exhaust
    };

    protected override IEnumerable<DynamicVar> CanonicalVars => new DynamicVar[]
    {
        new DamageVar(33m, DamageProps.card)
    };

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // A null target throws before the animation, so no partial effect takes place.
        ArgumentNullException.ThrowIfNull(cardPlay.Target, "cardPlay.Target");

        await BrinovikAnimHelper.PlayAttackAsync(Owner.Creature, 3f);
        await DamageCmd.Attack(DynamicVars.Damage.BaseValue)
            .FromCard(this)
            .Targeting(cardPlay.Target)
            .Execute(choiceContext);
        BrinovikAnimHelper.SwitchToIdle();

        // Return all cards from exhaust pile to draw pile
        var exhaustPile = PileType.Exhaust.GetPile(Owner);
        // The exhaust pile is copied before the loop because each Add moves a card out of it, and
        // iterating the live collection would change it while it is being enumerated. An empty
        // exhaust pile simply skips the loop.
        var cardsInExhaust = exhaustPile.Cards.ToList();
        foreach (var card in cardsInExhaust)
        {
            await CardPileCmd.Add(card, PileType.Draw);
        }

        await CardPileCmd.RemoveFromCombat(this);
    }
}
