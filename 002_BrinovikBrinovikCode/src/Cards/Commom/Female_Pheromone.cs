/*
 * A one-cost skill that lowers a chosen enemy's Strength by 3, or by 5 after upgrading, then
 * places an Estrus card on top of its owner's draw pile with a preview. The loss is applied as a
 * negative amount of StrengthPower, with the owner's creature and this card recorded as its
 * source.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Brinovik.BrinovikCode.Cards.Status;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.Nodes.CommonUi;

namespace Brinovik.BrinovikCode.Cards.Commom;
public class Female_Pheromone : BrinovikCard
{
    //名字    费用  类型     稀有度    目标
	public Female_Pheromone():base(1,CardType.Skill,CardRarity.Common,TargetType.AnyEnemy)
    {
    }
    public override string PortraitPath => CardPortrait("FemalePheromone.png");

    // 描述变量
    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new DynamicVar("EnemyStrengthLoss", 3),
    ];

    // 悬浮提示
    protected override IEnumerable<IHoverTip> ExtraHoverTips => new List<IHoverTip>
    {
        HoverTipFactory.FromCard<Estrus>(),
        HoverTipFactory.FromPower<StrengthPower>()
    };
    
    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // 强制类型检查
        ArgumentNullException.ThrowIfNull(cardPlay.Target, nameof(cardPlay.Target));
        
        // The cast animation is awaited with the character's own delay, so the debuff lands after
        // the motion.
        await CreatureCmd.TriggerAnim(Owner.Creature, "Cast", Owner.Character.CastAnimDelay);
        // Negating the stored value turns the positive "EnemyStrengthLoss" of 3 into a Strength
        // application of -3.
        await PowerCmd.Apply<StrengthPower>(choiceContext,
            cardPlay.Target, 
            -DynamicVars["EnemyStrengthLoss"].BaseValue,   
            Owner.Creature, 
            this);
        
        var estrus = CombatState.CreateCard<Estrus>(Owner); 
        var result = await CardPileCmd.AddGeneratedCardToCombat(estrus, PileType.Draw, Owner, CardPilePosition.Top);
        CardCmd.PreviewCardPileAdd(result, 1.2f, CardPreviewStyle.MessyLayout);
    }

    protected override void OnUpgrade()
    {
        // 3 plus 2 gives a Strength loss of 5 once upgraded.
        DynamicVars["EnemyStrengthLoss"].UpgradeValueBy(2);
    }
}
