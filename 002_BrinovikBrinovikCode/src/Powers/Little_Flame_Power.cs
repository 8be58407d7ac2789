/*
 * At the start of the owner's turn, raises the Damage variable of every Fox_Fire card currently in
 * hand by the power's Amount. Fox_Fire cards in other piles are left unchanged.
 */
using System.Linq;
using System.Threading.Tasks;

using Godot;

using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Powers;

using Brinovik.BrinovikCode.Cards.Token;

namespace Brinovik.BrinovikCode.Powers;

public sealed class Little_Flame_Power : Brinovik_Power
{
    public override PowerType Type => PowerType.Buff;
    public override PowerStackType StackType => PowerStackType.Single;

    public override string CustomPackedIconPath => "res://Brinovik/Images/Powers/LittleFlame-P.png";
    public override string CustomBigIconPath => "res://Brinovik/Images/Powers/LittleFlame-P.png";
    
    // 每回合开始时增加狐火伤害
    public override async Task AfterPlayerTurnStart(PlayerChoiceContext choiceContext, Player player)
    {
        if (player != Owner.Player)
            return;

        var layers = Amount;
        if (layers <= 0)
            return;

        // 找到手牌里所有的狐火卡牌
        var hand = PileType.Hand.GetPile(Owner.Player).Cards;
        // The hand is copied to a list, so it is scanned once before any card is changed.
        var foxFires = hand.Where(c => c is BrinovikCode.Cards.Token.Fox_Fire).ToList();

        foreach (var fox in foxFires)
        {
            // A Fox_Fire whose Damage entry is missing, or is not a DamageVar, is skipped. With
            // Amount 2 and two Fox_Fire in hand, each card gains 2 damage.
            if (fox.DynamicVars.TryGetValue("Damage", out var dynVar) && dynVar is DamageVar damageVar)
            {
                damageVar.UpgradeValueBy(layers); 
            }
        }
    }
}
