/*
 * Puts one Attack_Bai_Sema card on top of the owner's draw pile, upgraded when this card is, and
 * previews the addition.
 */
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Cards;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Templates;
using MegaCrit.Sts2.Core.Nodes.CommonUi;
using System.Collections.Generic;
using System.Threading.Tasks;
using Brinovik.BrinovikCode.Extensions;
using Brinovik.BrinovikCode.Cards.Token;

namespace Brinovik.BrinovikCode.Cards.Uncommon;

public class Expansion_Attack_Bai_Sema : BrinovikCard
{
    /// <summary>
    /// Costs 2 energy and targets only the player.
    /// </summary>
    public Expansion_Attack_Bai_Sema() : base(2, CardType.Skill, CardRarity.Uncommon, TargetType.Self) { }

    public override string PortraitPath => CardPortrait("ExpansionAttackBaiSema.png");

    protected override IEnumerable<IHoverTip> ExtraHoverTips => new List<IHoverTip>
    {
        HoverTipFactory.FromCard<Attack_Bai_Sema>(false)
    };

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        Attack_Bai_Sema attackBai = CombatState!.CreateCard<Attack_Bai_Sema>(Owner);
        // The upgrade is applied before the card is added, so both the preview and the draw pile
        // show the upgraded version.
        if (IsUpgraded)
        {
            CardCmd.Upgrade(attackBai, CardPreviewStyle.EventLayout);
        }

        CardPileAddResult result = await CardPileCmd.AddGeneratedCardToCombat(attackBai, PileType.Draw, Owner, CardPilePosition.Top);
        CardCmd.PreviewCardPileAdd(result, 1.2f, CardPreviewStyle.EventLayout);
    }

    /// <summary>
    /// Upgrading changes nothing on this card itself; its only effect is the upgraded card created
    /// in OnPlay.
    /// </summary>
    protected override void OnUpgrade() { }
}
