/*
 * Each play puts a Goki_Thaumaturgy token on top of the owner's draw pile. If no
 * Exorcism_Tag_Zenki is found in the owner's draw, hand, discard or exhaust piles, it also creates
 * one and puts it on top. Exorcism_Tag_Zenki does the mirror image, so while both tags exist each
 * play only adds a token, and if one tag disappears the other recreates it. Every addition is
 * previewed in the event layout.
 */
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using MegaCrit.Sts2.Core.Entities.Creatures;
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

public class Exorcism_Tag_Goki : BrinovikCard
{
    public Exorcism_Tag_Goki() : base(3, CardType.Skill, CardRarity.Uncommon, TargetType.Self) { }

    public override string PortraitPath => CardPortrait("ExorcismTagGoki.png");

    protected override IEnumerable<DynamicVar> CanonicalVars => Array.Empty<DynamicVar>();

    protected override IEnumerable<IHoverTip> ExtraHoverTips => new List<IHoverTip>
    {
        HoverTipFactory.FromCard<Goki_Thaumaturgy>(false),
        HoverTipFactory.FromCard<Exorcism_Tag_Zenki>(false)
    };

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        Goki_Thaumaturgy goki = CombatState!.CreateCard<Goki_Thaumaturgy>(Owner);
        CardPileAddResult resultGoki = await CardPileCmd.AddGeneratedCardToCombat(goki, PileType.Draw, Owner, CardPilePosition.Top);
        CardCmd.PreviewCardPileAdd(resultGoki, 1.2f, CardPreviewStyle.EventLayout);

        // Only these four piles are searched. A Zenki held anywhere else does not count, so a new
        // one is created.
        bool hasZenki = false;
        hasZenki |= PileType.Draw.GetPile(Owner).Cards.Any(c => c is Exorcism_Tag_Zenki);
        hasZenki |= PileType.Hand.GetPile(Owner).Cards.Any(c => c is Exorcism_Tag_Zenki);
        hasZenki |= PileType.Discard.GetPile(Owner).Cards.Any(c => c is Exorcism_Tag_Zenki);
        hasZenki |= PileType.Exhaust.GetPile(Owner).Cards.Any(c => c is Exorcism_Tag_Zenki);

        if (!hasZenki)
        {
            Exorcism_Tag_Zenki zenki = CombatState!.CreateCard<Exorcism_Tag_Zenki>(Owner);
            // The partner inherits this card's upgrade, so an upgraded pair keeps recreating
            // upgraded copies, each costing 2.
            if (IsUpgraded)
            {
                CardCmd.Upgrade(zenki, CardPreviewStyle.EventLayout);
            }
            // Added after the token, so this tag sits above the token on the draw pile.
            CardPileAddResult resultZenki = await CardPileCmd.AddGeneratedCardToCombat(zenki, PileType.Draw, Owner, CardPilePosition.Top);
            CardCmd.PreviewCardPileAdd(resultZenki, 1.2f, CardPreviewStyle.EventLayout);
        }
    }

    protected override void OnUpgrade()
    {
        // Lowers the cost from 3 to 2.
        EnergyCost.UpgradeBy(-1);
    }
}
