using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using Brinovik.BrinovikCode.Extensions;

namespace Brinovik.BrinovikCode.Cards.Token;

/// <summary>
/// 地之咏唱：the middle of the chant (People_Chant → Earth_Chant → Heaven_Chant). Like People_Chant
/// it puts the next chant into hand, upgraded if this card is, then leaves the combat.
/// </summary>
public class Earth_Chant : BrinovikTokenCard
{
    public Earth_Chant()
        : base(1, CardType.Skill, CardRarity.Token, TargetType.Self)
    {
    }

    public override string PortraitPath => BrinovikCard.CardPortrait("EarthChant.png");

    public override IEnumerable<CardKeyword> CanonicalKeywords => [BrinovikKeyword.VirtualImage];

    protected override IEnumerable<IHoverTip> ExtraHoverTips => [HoverTipFactory.FromCard<Heaven_Chant>()];

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        var heaven = CombatState.CreateCard<Heaven_Chant>(Owner);
        if (IsUpgraded)
        {
            CardCmd.Upgrade(heaven, CardPreviewStyle.MessyLayout);
        }
        var result = await CardPileCmd.AddGeneratedCardToCombat(heaven, PileType.Hand, Owner, CardPilePosition.Random);
        CardCmd.PreviewCardPileAdd(result, 1.2f, CardPreviewStyle.MessyLayout);
        await CardPileCmd.RemoveFromCombat(this);
    }

    /// <summary>
    /// Empty on purpose; the upgrade works only through the IsUpgraded check in OnPlay.
    /// </summary>
    protected override void OnUpgrade() { }
}
