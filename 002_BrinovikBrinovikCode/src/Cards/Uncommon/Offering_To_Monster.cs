/*
 * Defines a one-cost uncommon skill that draws cards, grants energy and then turns the top card of
 * the draw pile into an Estrus card. The draw count and the energy come from the card's dynamic
 * variables, which both start at two. Upgrading raises only the draw count. The transform runs
 * after the draw, so it hits whichever card is on top once the drawn cards have left the pile.
 */
using BaseLib.Abstracts;
using BaseLib.Utils;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Cards;
using MegaCrit.Sts2.Core.Nodes.CommonUi;
using Brinovik.BrinovikCode.Cards.Status;
using static MegaCrit.Sts2.Core.Entities.Cards.CardKeyword;

namespace Brinovik.BrinovikCode.Cards.Uncommon;

public class Offering_To_Monster() : BrinovikCard(1, CardType.Skill, CardRarity.Uncommon, TargetType.Self)
{
    public override string PortraitPath => CardPortrait("OfferingToMonster.png");

    protected override IEnumerable<DynamicVar> CanonicalVars => [
        new EnergyVar(2),
        new CardsVar(2)
    ];

    protected override IEnumerable<IHoverTip> ExtraHoverTips =>
    [
        EnergyHoverTip,
        HoverTipFactory.FromCard<Estrus>()
    ];

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // Effect 1: Draw cards
        int drawCount = DynamicVars.Cards.IntValue;
        // A zero or negative count skips the draw call entirely.
        if (drawCount > 0)
        {
            await CardPileCmd.Draw(choiceContext, drawCount, Owner);
        }

        // Effect 2: Gain Energy
        await PlayerCmd.GainEnergy(DynamicVars.Energy.IntValue, Owner);

        // Effect 3: Transform the top card of draw pile into "Estrus"
        var drawPile = PileType.Draw.GetPile(Owner);
        // The first entry of the pile's card list is taken as the top card. On an empty pile it is
        // null and no transform happens.
        var topCard = drawPile.Cards.FirstOrDefault();
        if (topCard != null)
        {
            await CardCmd.TransformTo<Estrus>(topCard, CardPreviewStyle.HorizontalLayout);
        }
    }

    protected override void OnUpgrade()
    {
        // With the base value of 2, an upgraded copy draws 3.
        DynamicVars.Cards.UpgradeValueBy(1m);
    }
}
