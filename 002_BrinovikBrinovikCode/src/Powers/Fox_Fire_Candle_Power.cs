/*
 * At the start of the owner's turn, adds Amount new Fox_Fire tokens to the end of the hand. Each
 * one is created separately through CombatState, so every copy is its own card instance.
 */
using BaseLib.Abstracts;

using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Powers;

namespace Brinovik.BrinovikCode.Powers;

/// <summary>
/// Fox Fire Candle Power
/// </summary>
public sealed class Fox_Fire_Candle_Power : Brinovik_Power
{
    public override PowerType Type => PowerType.Buff;
    public override PowerStackType StackType => PowerStackType.Single;
    public override string CustomPackedIconPath => "res://Brinovik/Images/Powers/FoxFireCandle-P.png";
    public override string CustomBigIconPath => "res://Brinovik/Images/Powers/FoxFireCandle-P.png";


    protected override IEnumerable<IHoverTip> ExtraHoverTips =>
    [
        HoverTipFactory.FromCard<BrinovikCode.Cards.Token.Fox_Fire>()];
    
    public override async Task AfterPlayerTurnStart(PlayerChoiceContext choiceContext, Player player)
    {
        // Turn-start hooks fire for every player, and only the owner's turn counts.
        if (player != Owner.Player)
            return;

        // Amount is read once before the loop. With Amount 2, two Fox_Fire cards are added, and
        // with 0 or less the loop adds none.
        var count = Amount;
        for (var i = 0; i < count; i++)
        {
            var foxFire = CombatState.CreateCard<BrinovikCode.Cards.Token.Fox_Fire>(Owner.Player); // 2. 从 CombatState 唯一地创建这个卡牌的私有副本
            await CardPileCmd.AddGeneratedCardToCombat(foxFire, PileType.Hand, Owner.Player, CardPilePosition.Bottom); // 3. 添加这个副本到手牌
        }
    }
}
