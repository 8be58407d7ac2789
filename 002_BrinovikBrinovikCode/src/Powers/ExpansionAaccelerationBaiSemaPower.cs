/*
 * Runs each time the owner's player enters the auto post-play phase. It creates a fresh
 * AaccelerationBaiSema token card, puts it at the bottom of the draw pile, then flashes the power
 * icon. The stack type is Single and Amount is never read, so each trigger adds exactly one card
 * however the power was applied.
 */
using BaseLib.Abstracts;
using BaseLib.Utils;

using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.ValueProps;

namespace Brinovik.BrinovikCode.Powers;

/// <summary>
/// Expansion Aacceleration Bai Sema Power
/// </summary>
public sealed class ExpansionAaccelerationBaiSemaPower : Brinovik_Power
{
    public override PowerType Type => PowerType.Buff;
    
    /// <summary>
    /// The hover tip previews the token card this power generates.
    /// </summary>
    protected override IEnumerable<IHoverTip> ExtraHoverTips =>
        [
         HoverTipFactory.FromCard<BrinovikCode.Cards.Token.AaccelerationBaiSema>()];  
    
    public override PowerStackType StackType => PowerStackType.Single;
    
    public override string CustomPackedIconPath => "res://Brinovik/Images/Powers/ExpansionAaccelerationBaiSema-P.png";
    public override string CustomBigIconPath => "res://Brinovik/Images/Powers/ExpansionAaccelerationBaiSema-P.png";
    
    /// <summary>
    /// Add an Aacceleration Bai Sema card to the draw pile.
    /// </summary>
    public override async Task AfterAutoPostPlayPhaseEntered(PlayerChoiceContext choiceContext, Player player)
    {
        // The hook runs for every player, so phases belonging to other players are ignored here.
        if (player == Owner.Player)
        {
            await CardPileCmd.AddGeneratedCardToCombat(
                CombatState.CreateCard<BrinovikCode.Cards.Token.AaccelerationBaiSema>(Owner.Player),
                PileType.Draw,
                Owner.Player,
                CardPilePosition.Bottom); 
            
            Flash();
        }
    }

}
