/*
 * A zero-cost token skill that gives its owner the energy held in its energy variable, 10, and
 * then removes itself from combat.
 */
using System.Threading.Tasks;
using Brinovik.BrinovikCode.Extensions;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;

namespace Brinovik.BrinovikCode.Cards.Tarot;

/// <summary>
/// 节制
/// [技能]
/// [虚影]
/// • 获得10点[能量]。
/// </summary>
public class Temperance : TarotCard
{
    public Temperance() : base(0, CardType.Skill, CardRarity.Token, TargetType.Self)
    {
    }

    public override string PortraitPath => CardPortrait("Temperance.png");

    public override int MaxUpgradeLevel => 0;

    public override IEnumerable<CardKeyword> CanonicalKeywords => new List<CardKeyword> 
    { 
        BrinovikKeyword.VirtualImage
    };

    protected override IEnumerable<DynamicVar> CanonicalVars => new List<DynamicVar>
    {
        new EnergyVar(10)
    };

    /// <summary>
    /// This adds the energy tooltip next to the card so the energy term in its text is explained.
    /// </summary>
    protected override IEnumerable<IHoverTip> ExtraHoverTips => new List<IHoverTip> 
    { 
        this.EnergyHoverTip
    };

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // IntValue turns the energy variable into a whole amount for GainEnergy. The card removes
        // itself right after, so it gives this energy only once per combat.
        await PlayerCmd.GainEnergy(DynamicVars.Energy.IntValue, Owner);
        await CardPileCmd.RemoveFromCombat(this);
    }
}
