/*
 * Mirror of Exorcism_Tag_Goki: each play puts a Zenki_Thaumaturgy token on top of the owner's draw
 * pile. It then searches the owner's draw, hand, discard and exhaust piles for an
 * Exorcism_Tag_Goki. If none is found, it creates one on top of the draw pile. Each addition is
 * previewed with CardCmd.PreviewCardPileAdd in the event layout at a scale of 1.2.
 */
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Cards;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.ValueProps;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Templates;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Nodes.CommonUi;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System;
using Brinovik.BrinovikCode.Extensions;
using Brinovik.BrinovikCode.Cards.Token;

namespace Brinovik.BrinovikCode.Cards.Uncommon;

public class Exorcism_Tag_Zenki : BrinovikCard
{
    public Exorcism_Tag_Zenki() : base(3, CardType.Skill, CardRarity.Uncommon, TargetType.Self) { }

    public override string PortraitPath => CardPortrait("ExorcismTagZenki.png");

    protected override IEnumerable<DynamicVar> CanonicalVars => Array.Empty<DynamicVar>();

    protected override IEnumerable<IHoverTip> ExtraHoverTips => new List<IHoverTip>
    {
        HoverTipFactory.FromCard<Zenki_Thaumaturgy>(false),
        HoverTipFactory.FromCard<Exorcism_Tag_Goki>(false)
    };

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // The token is added before the search, so it reaches the draw pile whether or not a Goki
        // is created afterwards.
        Zenki_Thaumaturgy zenki = CombatState!.CreateCard<Zenki_Thaumaturgy>(Owner);
        CardPileAddResult resultZenki = await CardPileCmd.AddGeneratedCardToCombat(zenki, PileType.Draw, Owner, CardPilePosition.Top);
        CardCmd.PreviewCardPileAdd(resultZenki, 1.2f, CardPreviewStyle.EventLayout);

        // Each |= runs its own search, and the flag ends true if any of the four piles holds a
        // Goki.
        bool hasGoki = false;
        hasGoki |= PileType.Draw.GetPile(Owner).Cards.Any(c => c is Exorcism_Tag_Goki);
        hasGoki |= PileType.Hand.GetPile(Owner).Cards.Any(c => c is Exorcism_Tag_Goki);
        hasGoki |= PileType.Discard.GetPile(Owner).Cards.Any(c => c is Exorcism_Tag_Goki);
        hasGoki |= PileType.Exhaust.GetPile(Owner).Cards.Any(c => c is Exorcism_Tag_Goki);

        if (!hasGoki)
        {
            Exorcism_Tag_Goki goki = CombatState!.CreateCard<Exorcism_Tag_Goki>(Owner);
            // An upgraded Zenki produces an upgraded Goki, whose own OnUpgrade lowers its cost
            // from 3 to 2.
            if (IsUpgraded)
            {
                CardCmd.Upgrade(goki, CardPreviewStyle.EventLayout);
            }
            // Added last, so the new Goki sits above the Zenki token.
            CardPileAddResult resultGoki = await CardPileCmd.AddGeneratedCardToCombat(goki, PileType.Draw, Owner, CardPilePosition.Top);
            CardCmd.PreviewCardPileAdd(resultGoki, 1.2f, CardPreviewStyle.EventLayout);
        }
    }

    protected override void OnUpgrade()
    {
        // Lowers the cost from 3 to 2. The upgrade also carries over to any Goki this card
        // creates.
        EnergyCost.UpgradeBy(-1);
    }
}
