/*
 * A zero-cost status card that, when played, gains energy, draws one card and removes itself from
 * combat. Unupgraded, the energy value is 0, so the gain step adds nothing and only the draw
 * matters.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using Brinovik.BrinovikCode.Extensions;

namespace Brinovik.BrinovikCode.Cards.Token;

public class Tingle : BrinovikTokenCard
{
    public Tingle()
        : base(0, CardType.Status, CardRarity.Status, TargetType.Self)
    {
    }

    public override string PortraitPath => BrinovikCard.CardPortrait("Tingle.png");

    public override IEnumerable<CardKeyword> CanonicalKeywords => new List<CardKeyword>
    {
        BrinovikKeyword.VirtualImage
    };

    protected override IEnumerable<DynamicVar> CanonicalVars => new DynamicVar[]
    {
        new EnergyVar(0),
        new CardsVar(1)
    };

    protected override IEnumerable<IHoverTip> ExtraHoverTips => new List<IHoverTip>
    {
        EnergyHoverTip
    };

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // This runs before the draw, using the IntValue of the EnergyVar: 0 before the upgrade and
        // 1 after it.
        await PlayerCmd.GainEnergy(DynamicVars.Energy.IntValue, Owner);
        await CardPileCmd.Draw(choiceContext, DynamicVars.Cards.BaseValue, Owner);
        await CardPileCmd.RemoveFromCombat(this);
    }

    protected override void OnUpgrade()
    {
        // Raises energy from 0 to 1, while the draw of one card stays unchanged.
        DynamicVars.Energy.UpgradeValueBy(1m);
    }
}
