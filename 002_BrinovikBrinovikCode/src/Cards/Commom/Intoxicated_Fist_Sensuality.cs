/*
 * A two-cost attack that strikes one enemy for 18 damage, or 24 upgraded, then creates three
 * Estrus cards and stacks them on top of its owner's draw pile with a preview. The cards are added
 * after the hit, so the owner's next three draws take them unless the pile changes first.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Brinovik.BrinovikCode.Cards.Status;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.CommonUi;
using MegaCrit.Sts2.Core.ValueProps;

namespace Brinovik.BrinovikCode.Cards.Commom;
public class Intoxicated_Fist_Sensuality : BrinovikCard
{
    //名字    费用  类型     稀有度    目标
	public Intoxicated_Fist_Sensuality():base(2,CardType.Attack,CardRarity.Common,TargetType.AnyEnemy)
    {
    }
    public override string PortraitPath => CardPortrait("IntoxicatedFistSensuality.png");
    
    // 描述变量
    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new DamageVar(18, DamageProps.card),
    ];

    // 悬浮提示
    protected override IEnumerable<IHoverTip> ExtraHoverTips => new List<IHoverTip>
    {
        HoverTipFactory.FromCard<Estrus>(),
    };
    
    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        await BrinovikAnimHelper.PlayAttackAsync(Owner.Creature);
        await DamageCmd.Attack(DynamicVars.Damage.BaseValue)
            .FromCard(this)
            .Targeting(cardPlay.Target)
            .Execute(choiceContext);  
        
        // Idle is restored after the damage resolves and before the Estrus cards are generated.
        BrinovikAnimHelper.SwitchToIdle();
        
        // The three copies are collected into one list and added in one call, not one at a time.
        var estrusCards = new List<CardModel>();
        for (int i = 0; i < 3; i++)
        {
            var estrus = CombatState.CreateCard<Estrus>(Owner);
            estrusCards.Add(estrus);
            
        }
        var result = await CardPileCmd.AddGeneratedCardsToCombat(estrusCards, PileType.Draw, Owner,
            CardPilePosition.Top);
        CardCmd.PreviewCardPileAdd(result, 1.2f, CardPreviewStyle.MessyLayout);
    }

    protected override void OnUpgrade()
    {
        // 18 plus 6 gives 24 damage once upgraded.
        DynamicVars.Damage.UpgradeValueBy(6m);
    }
}
