/*
 * A nine-cost curse that hurts its owner. Whenever a turn ends with it still in hand, it deals its
 * damage value of 20, flagged Unpowered and Move, to the owner's own creature.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Cards;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.MonsterMoveStateMachine;
using MegaCrit.Sts2.Core.ValueProps;

namespace Brinovik.BrinovikCode.Cards.AllIn;

public class Personal_Destruction : AllInCard
{
    public Personal_Destruction() : base(9, MegaCrit.Sts2.Core.Entities.Cards.CardType.Curse,
        MegaCrit.Sts2.Core.Entities.Cards.CardRarity.Event, TargetType.Self)
    {
    }

    public override string PortraitPath => CardPortrait("PersonalDestruction.png");

    public override int MaxUpgradeLevel => 0;

    /// <summary>
    /// Turns on the turn-end-in-hand hook that OnTurnEndInHand below implements.
    /// </summary>
    public override bool HasTurnEndInHandEffect => true;

    protected override IEnumerable<DynamicVar> CanonicalVars =>
        [new DamageVar(20, ValueProp.Unpowered | ValueProp.Move)];

    /// <summary>
    /// This card is the damage source and the owner's creature is the target, so the 20 damage
    /// lands on the player holding it.
    /// </summary>
    protected override async Task OnTurnEndInHand(PlayerChoiceContext choiceContext)
    {
        await CreatureCmd.Damage(choiceContext, Owner.Creature, DynamicVars.Damage, this);
    }
}
