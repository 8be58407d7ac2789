/*
 * Two-cost curse that cannot be upgraded and carries `VirtualImage`. Playing it does nothing
 * except remove it from combat, so getting rid of it costs 2 energy. `Semen_Taste` creates copies
 * of it in the draw pile at turn end.
 */
using Godot;
using Brinovik.BrinovikCode.Extensions;
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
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
using Brinovik.BrinovikCode.Extensions;

namespace Brinovik.BrinovikCode.Cards.Status;

public class Estrus : BrinovikCard
{
    public Estrus() : base(2, CardType.Curse,
        CardRarity.Status, TargetType.Self)
    {
    }
    
        
    public override string PortraitPath => CardPortrait("Estrus.png");

    public override int MaxUpgradeLevel => 0;

    public override IEnumerable<CardKeyword> CanonicalKeywords =>
        new List<CardKeyword> {BrinovikKeyword.VirtualImage};
    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // Removal rather than discard keeps the card from cycling back through the piles.
        await CardPileCmd.RemoveFromCombat(this);
        
    }
}
