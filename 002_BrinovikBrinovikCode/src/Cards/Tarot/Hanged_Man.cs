/*
 * A tarot card that moves every exhausted card back into the draw pile. For each card returned, it
 * adds one newly created Restraint card to the discard pile. It then removes itself from combat.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.CommonUi;
using MegaCrit.Sts2.Core.ValueProps;
using Brinovik.BrinovikCode.Cards.Status;
using Brinovik.BrinovikCode.Extensions;

namespace Brinovik.BrinovikCode.Cards.Tarot;

public class Hanged_Man : TarotCard
{
    public Hanged_Man()
        : base(0, CardType.Skill, CardRarity.Tarot, TargetType.Self)
    {
    }

    public override string PortraitPath => CardPortrait("HangedMan.png");
    public override int MaxUpgradeLevel => 0;

    public override IEnumerable<CardKeyword> CanonicalKeywords => new List<CardKeyword>
    {
        BrinovikKeyword.VirtualImage
    };

    /// <summary>
    /// Shows Restraint's tooltip, since playing this card adds Restraint cards.
    /// </summary>
    protected override IEnumerable<IHoverTip> ExtraHoverTips => new List<IHoverTip>
    {
        HoverTipFactory.FromCard<Restraint>()
    };

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        var exhaustPile = PileType.Exhaust.GetPile(Owner);
        var cardsInExhaust = exhaustPile.Cards.ToList();
        // The count is captured before the move empties the exhaust pile. It decides how many
        // Restraints are made: for example, 3 exhausted cards give 3 Restraints.
        var count = cardsInExhaust.Count;


        foreach (var card in cardsInExhaust)
        {
            await CardPileCmd.Add(card, PileType.Draw);
        }

        // Each Restraint is created for the owner through the combat state, one per returned card.
        var restraints = new List<CardModel>();

        for (var i = 0; i < count; i++)
        {
            restraints.Add(CombatState.CreateCard<Restraint>(Owner));
        }

        // When the exhaust pile was empty, nothing is added and no preview is shown.
        if (restraints.Count > 0)
        {
            var result = await CardPileCmd.AddGeneratedCardsToCombat(restraints, PileType.Discard, Owner);
            // The preview uses the cards returned by the add call, so it shows what actually
            // entered the discard pile.
            CardCmd.PreviewCardPileAdd(result, 1.2f, CardPreviewStyle.HorizontalLayout);
        }

        await CardPileCmd.RemoveFromCombat(this);
    }
}
