/*
 * Defines a playable event curse that costs 3 energy and targets its owner. Playing it ends the
 * owner's turn. Each turn that ends with the card still in hand puts 10 Mlyq on the owner. It has
 * no keywords or dynamic values, and no combat countdown or removal logic of its own.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models.Orbs;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using System.Threading.Tasks;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mlsqsj03 : ModCardTemplate
{
    private const int energyCost = 3;
    private const CardType type = CardType.Curse;
    private const CardRarity rarity = CardRarity.Event;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = false;

    public override int MaxUpgradeLevel => 0;
    public override bool CanBeGeneratedInCombat => false;
    public override bool CanBeGeneratedByModifiers => false;
    public override bool HasTurnEndInHandEffect => true;

    protected override IEnumerable<DynamicVar> CanonicalVars => [];

    public override IEnumerable<CardKeyword> CanonicalKeywords => [];

    public override CardAssetProfile AssetProfile => new CardAssetProfile(
        "res://EVREVEL/ui/cards/mlsqsj03.png",  // 如有专属立绘可放这里
        FramePath: "res://EVREVEL/ui/kakuang/cscfk.png",  // 默认诅咒框
        FramePortraitPath: "res://EVREVEL/ui/kakuang/cscfkhf.png",  // 默认高分辨率诅咒框
        EnergyIconPath: "res://EVREVEL/ui/kakuang/cscfkhf.png"
    );

    public Mlsqsj03() :
        base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
    {
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // The only effect of playing the card is to end the owner's turn through
        // PlayerCmd.EndTurn.
        PlayerCmd.EndTurn(Owner, false);
    }

    protected override async Task OnTurnEndInHand(PlayerChoiceContext choiceContext)
    {
        // Skips both the animation and the 10 Mlyq when there is no owner creature.
        if (Owner?.Creature == null) return;  // 确保拥有者创建物存在
        
        await CreatureCmd.TriggerAnim(Owner.Creature, "csdebuff", Owner.Character.CastAnimDelay);
        
        // The penalty is a fixed 10 stacks, with the owner as both the target and the source.
        await PowerCmd.Apply<Mlyq>(choiceContext, Owner.Creature, 10, Owner.Creature, this);
    }
    
    protected override void OnUpgrade()
    {
    }
}
