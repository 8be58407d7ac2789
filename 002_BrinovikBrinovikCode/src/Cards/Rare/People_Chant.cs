/*
 * Creates an Earth_Chant for the owner, upgrading it first if this card is upgraded. It then adds
 * the new card to a random position in the hand, previews the addition and waits half a second.
 * Heaven_Chant appears here only as a hover tip.
 */
using BaseLib.Abstracts;
using BaseLib.Utils;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Nodes.CommonUi;
using Brinovik.BrinovikCode.Cards.Token;

using MegaCrit.Sts2.Core.Models;

namespace Brinovik.BrinovikCode.Cards.Rare;

public class People_Chant : BrinovikCard
{
    public People_Chant() : base(1, CardType.Skill, CardRarity.Rare, TargetType.Self) { }

    public override string PortraitPath => CardPortrait("PeopleChant.png");

    protected override IEnumerable<IHoverTip> ExtraHoverTips => [
        HoverTipFactory.FromCard<Earth_Chant>(),
        HoverTipFactory.FromCard<Heaven_Chant>(),
    ];

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay) {
        var earth = CombatState.CreateCard<Earth_Chant>(Owner);
        if (IsUpgraded) {
            CardCmd.Upgrade(earth, CardPreviewStyle.MessyLayout);
        }
        // The card is upgraded before it is added, so it reaches the hand already in its final
        // form.
        var result = await CardPileCmd.AddGeneratedCardToCombat(earth, PileType.Hand, Owner, CardPilePosition.Random);
        CardCmd.PreviewCardPileAdd(result, 1.2f, CardPreviewStyle.MessyLayout);
        await Cmd.Wait(0.5f);
    }

    /// <summary>
    /// Upgrading has no direct effect here; OnPlay checks IsUpgraded to decide whether to upgrade
    /// the created Earth_Chant.
    /// </summary>
    protected override void OnUpgrade() { }
}
