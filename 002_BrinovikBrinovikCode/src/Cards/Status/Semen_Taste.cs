/*
 * Zero-cost curse that cannot be upgraded and carries `VirtualImage`. Playing it draws one card,
 * gains one energy and removes itself from combat. Each turn it ends in hand, it creates a new
 * `Estrus` in the draw pile and shows the addition as a preview. The card stays in hand
 * afterwards, so holding it for two turns adds two `Estrus` copies.
 */
using Godot;
using Brinovik.BrinovikCode.Extensions;
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.CardSelection;
using MegaCrit.Sts2.Core.DevConsole;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Hooks;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Logging;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.PowersByCard;
using MegaCrit.Sts2.Core.MonsterMoves.Intents;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.ValueProps;
using Brinovik.BrinovikCode;
using Brinovik.BrinovikCode.Extensions;
using RestraintCard = Brinovik.BrinovikCode.Cards.Status.Restraint;
using MegaCrit.Sts2.Core.Nodes.CommonUi;

namespace Brinovik.BrinovikCode.Cards.Status;

public class Semen_Taste : BrinovikCard
{
    public Semen_Taste() : base(0, CardType.Curse,
        CardRarity.Status, TargetType.Self)
    {
    } 
    public override string PortraitPath => CardPortrait("SemenTaste.png");

    public override int MaxUpgradeLevel => 0;

    public override bool HasTurnEndInHandEffect => true;
        
    public override IEnumerable<CardKeyword> CanonicalKeywords =>
        new List<CardKeyword> {BrinovikKeyword.VirtualImage};
        
    /// <summary>
    /// Shows the energy tooltip, since playing the card grants energy.
    /// </summary>
    protected override IEnumerable<IHoverTip> ExtraHoverTips =>
        new List<IHoverTip>
            { base.EnergyHoverTip };
        
    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // Order matters: the draw happens before the energy gain, and both happen before the card
        // leaves combat.
        await CardPileCmd.Draw(choiceContext, 1, Owner);
        await PlayerCmd.GainEnergy(1, base.Owner);
        await CardPileCmd.RemoveFromCombat(this);
    }
    
    protected override async Task OnTurnEndInHand(PlayerChoiceContext choiceContext)
    {
        // The copy is created through the combat state for this owner, so it counts as a generated
        // card for this fight only.
        Estrus generatedCard = base.CombatState.CreateCard<Estrus>(this.Owner);
        CardPileAddResult result = await CardPileCmd.AddGeneratedCardToCombat(generatedCard, PileType.Draw, this.Owner);
        // The preview uses the result of the add, so it shows the card where it actually landed.
        CardCmd.PreviewCardPileAdd(result, 1.2f, CardPreviewStyle.MessyLayout);
    }
}
