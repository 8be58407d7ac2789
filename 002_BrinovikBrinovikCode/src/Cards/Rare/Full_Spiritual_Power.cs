/*
 * Skill card that exhausts the cards in hand, gains energy equal to the sum of their resolved
 * costs, then draws. The hand is copied to an array first, so the loop runs over a fixed snapshot
 * while exhausting changes the hand pile.
 */
using System.Collections.Generic;
using System.Linq;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
namespace Brinovik.BrinovikCode.Cards.Rare;

public class Full_Spiritual_Power : BrinovikCard
{
    // 能量消耗，卡牌类型，稀有度，目标类型
    public Full_Spiritual_Power() : base(2, CardType.Skill, CardRarity.Rare, TargetType.Self)
    {}
    protected override IEnumerable<DynamicVar> CanonicalVars => [new CardsVar(4)];
    protected override IEnumerable<IHoverTip> ExtraHoverTips =>
    [
        EnergyHoverTip,
        HoverTipFactory.FromKeyword(CardKeyword.Exhaust)
    ];

    public override string PortraitPath => CardPortrait("FullSpiritualPower.png");
    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        var cards = PileType.Hand.GetPile(Owner).Cards.ToArray();
        // The costs are summed before exhausting. A hand costing 1, 2 and 0 gives 3 energy,
        // followed by a draw of 4 cards, or 5 after upgrade.
        int totalEnergy = cards.Sum(card => card.EnergyCost.GetResolved());

        foreach (var card in cards)
        { await CardCmd.Exhaust(choiceContext, card); }

        await PlayerCmd.GainEnergy(totalEnergy, Owner);
        await CardPileCmd.Draw(choiceContext, DynamicVars.Cards.BaseValue, Owner);
    }

    protected override void OnUpgrade()
    { base.EnergyCost.UpgradeBy(-1);
        DynamicVars.Cards.UpgradeValueBy(1m);
    }
}
