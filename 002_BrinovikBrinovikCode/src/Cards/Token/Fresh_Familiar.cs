using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using Brinovik.BrinovikCode.Extensions;

namespace Brinovik.BrinovikCode.Cards.Token;

/// <summary>
/// 新生式神：the familiar Poor_Birth_Canal puts into the draw pile. Nothing in the code says what it
/// does, so it only does what every VirtualImage token does: played, it leaves the combat.
/// </summary>
public class Fresh_Familiar : BrinovikTokenCard
{
    public Fresh_Familiar()
        : base(0, CardType.Skill, CardRarity.Token, TargetType.Self)
    {
    }

    public override string PortraitPath => BrinovikCard.CardPortrait("FreshFamiliar.png");

    public override IEnumerable<CardKeyword> CanonicalKeywords => [BrinovikKeyword.VirtualImage];

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        await CardPileCmd.RemoveFromCombat(this);
    }
}
