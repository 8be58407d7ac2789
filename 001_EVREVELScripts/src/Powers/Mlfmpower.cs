/*
 * Hidden buff that adds its amount to the damage of powered attacks from cards carrying the Mlfl
 * keyword, when the owner is involved.
 */
using Godot;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.Keywords;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Powers;

[RegisterPower]
public class Mlfmpower : ModPowerTemplate
{
    public override PowerType Type => PowerType.Buff;

    public override PowerStackType StackType => PowerStackType.Single;

    public override Color AmountLabelColor => PowerModel._normalAmountLabelColor;

    protected override bool IsVisibleInternal => false;

    public override PowerAssetProfile AssetProfile => new PowerAssetProfile(
        IconAssetPath: "res://EVREVEL/ui/powers/zjgjc.png", 
        BigIconAssetPath: "res://EVREVEL/ui/powers/zjgjc.png");

    public override decimal ModifyDamageAdditive(Creature? target, decimal amount, ValueProp props, Creature? dealer, CardModel? cardSource, CardPlay? cardPlay)
    {
        // Returning zero from an additive modifier leaves damage unchanged. A card without the
        // keyword, or no card at all, gets no bonus.
        if (cardSource?.CanonicalKeywords?.Contains(MyKeywords.Mlfl) != true) return decimal.Zero;
        if (!props.IsPoweredAttack()) return decimal.Zero;
        // Passes if the owner deals the damage or if the card belongs to the owner's player.
        if (dealer != Owner && cardSource?.Owner != Owner.Player) return decimal.Zero;
        // With Amount 3, a 6-damage hit becomes 9.
        return Amount;
    }
}
