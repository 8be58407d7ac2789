/*
 * A token that punishes holding it. Playing it, at a cost of 10, only removes it from combat.
 * Leaving it in hand at turn end deals 30 damage to its own owner and then removes it. Either way,
 * the card is gone afterwards.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.ValueProps;
using Brinovik.BrinovikCode.Extensions;

namespace Brinovik.BrinovikCode.Cards.Token;

public class Last_Stand_Bai_Sema : BrinovikTokenCard
{
    public Last_Stand_Bai_Sema()
        : base(10, CardType.Skill, CardRarity.Token, TargetType.Self)
    {
    }

    public override string PortraitPath => BrinovikCard.CardPortrait("LastStandBaiSema.png");

    public override int MaxUpgradeLevel => 0;

    public override bool HasTurnEndInHandEffect => true;

    public override IEnumerable<CardKeyword> CanonicalKeywords => new List<CardKeyword>
    {
        BrinovikKeyword.VirtualImage
    };

    protected override IEnumerable<IHoverTip> ExtraHoverTips => new List<IHoverTip>
    {
    };

    /// <summary>
    /// The flags are combined with a bitwise OR, which keeps the normal card props and adds
    /// Unpowered on top.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars => new DynamicVar[]
    {
        new DamageVar(30m, DamageProps.card | ValueProp.Unpowered)
    };

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        await CardPileCmd.RemoveFromCombat(this);
    }

    /// <summary>
    /// The target is the owner's own creature, with this card as the damage source, and the card
    /// removes itself only after the hit.
    /// </summary>
    protected override async Task OnTurnEndInHand(PlayerChoiceContext choiceContext)
    {
        // Unpowered damage (ignoring strength)
        await CreatureCmd.Damage(choiceContext, Owner.Creature, DynamicVars.Damage, this);
        await CardPileCmd.RemoveFromCombat(this);
    }
}
