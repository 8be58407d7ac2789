/*
 * Costly attack card that deals one large hit to the chosen enemy and then puts
 * AaccelerationBaiSema cards into the owner's hand. The hit runs between the attack animation and
 * the switch back to idle. The cards are created and added one at a time after the hit.
 */
using System.Collections.Generic;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.ValueProps;
using Brinovik.BrinovikCode.Cards.Token;

namespace Brinovik.BrinovikCode.Cards.Rare;
public class Enlightened_One : BrinovikCard
{
    // 能量消耗，卡牌类型，稀有度，目标类型
    public Enlightened_One() : base(7, CardType.Attack, CardRarity.Rare, TargetType.AnyEnemy)
    {}
    public override string PortraitPath => CardPortrait("EnlightenedOne.png");
    protected override IEnumerable<DynamicVar> CanonicalVars => [new DamageVar(77, ValueProp.Move),new CardsVar(2)];
    protected override IEnumerable<IHoverTip> ExtraHoverTips => 
    [HoverTipFactory.FromCard<AaccelerationBaiSema>()];
    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        await BrinovikAnimHelper.PlayAttackAsync(Owner.Creature);
        await DamageCmd.Attack(DynamicVars.Damage.BaseValue)
            .FromCard(this)
            .Targeting(cardPlay.Target)
            .Execute(choiceContext);
        BrinovikAnimHelper.SwitchToIdle();
        
        int tokenCount = DynamicVars.Cards.IntValue;
        // Two cards are added by default and three after upgrade; each is created and added to
        // hand with its own awaited call.
        for (int i = 0; i < tokenCount; i++)
        {
            var aaccelerationBaiSema = CombatState.CreateCard<AaccelerationBaiSema>(Owner);
            await CardPileCmd.AddGeneratedCardToCombat(aaccelerationBaiSema, PileType.Hand, Owner);
        }
    }

    protected override void OnUpgrade()
    {
        // The upgrade drops the cost from 7 to 6, while damage stays at 77.
        base.EnergyCost.UpgradeBy(-1);
        DynamicVars.Cards.UpgradeValueBy(1m);
    }
}
