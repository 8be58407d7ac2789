using System;

using Godot;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.Rooms;
using MegaCrit.Sts2.Core.ValueProps;

namespace Brinovik.BrinovikCode.Powers;

/// <summary>
/// Curse_Power
/// </summary>
public sealed class Curse_Power : Brinovik_Power
{
    public override PowerType Type => PowerType.Debuff;
    public override PowerStackType StackType => PowerStackType.Single;
    public override Godot.Color AmountLabelColor => PowerModel._normalAmountLabelColor;
    public override string CustomPackedIconPath => "res://Brinovik/Images/Powers/Curse-P.png";
    public override string CustomBigIconPath => "res://Brinovik/Images/Powers/Curse-P.png";
    
    /// <summary>
    /// Each layer counts as one 5% trigger in the damage formula.
    /// </summary>
    private int TriggerCount => Amount;

    /// <summary>
    /// Calculation: max HP × Amount × 5%, capped at max HP
    /// </summary>
    public int CalculateTotalDamageNextTurn()
    {
        // A dead or missing owner takes no damage, so 0 is returned and the turn hook skips
        // damage.
        if (this.Owner is not { IsAlive: true })
            return 0;
        
        // The owner's current maximum health.
        var maxHp = this.Owner!.MaxHp; 
        // Worked example: 80 max HP and 3 layers give 80 × 0.15 = 12 damage; 20 or more layers
        // reach the max HP cap.
        var triggerCount = this.TriggerCount;
        
        // Percentage calculation: Health × Layer Count × 5%
        decimal rawDamage = maxHp * (triggerCount * 0.05m);

        // Never more than max HP
        var finalDamage = (int)Math.Min(rawDamage, maxHp);
        
        // The cast truncates, so 70 max HP and 1 layer give 3.5, which becomes 3.
        return finalDamage;
    }

    /// <summary>
    /// Triggered at the start of the owner's side turn
    /// </summary>
    public override async Task AfterSideTurnStart(
        CombatSide side,
        IReadOnlyList<Creature> participants,
        ICombatState combatState)
    {
        // Check if the owner exists and is in the fighting state
        if (this.Owner?.CombatState == null)
            return;
        
        // Only triggers at the start of the turn of the "owner"
        if (side != this.Owner.Side)
            return;

        // A result of 0, from no layers or too little max HP for a whole point, skips the damage
        // call.
        var damage = this.CalculateTotalDamageNextTurn();
        if (damage <= 0)
            return;

        
        // The side turn hook gets no choice context, so a throwing one is made; the damage must
        // not need a player choice.
        var choiceContext = new ThrowingPlayerChoiceContext();

        // Apply damage to the owner (ignoring block)
       await CreatureCmd.Damage(
            choiceContext,
            this.Owner,
            damage,
            ValueProp.Unblockable | ValueProp.Unpowered,
            null,
            null
        );
        
    }
}
