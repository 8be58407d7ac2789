/*
 * Shrinks its owner for as long as it holds stacks. Each change in the stack count rescales max HP
 * by 0.9 per stack added, or by 1.1111… per stack removed, keeps the owner's HP fraction and
 * rescales the creature node's size from the new total. The owner's powered attacks are multiplied
 * by 0.9 per stack. At each end of the owner's side turn the stacks are halved by applying a
 * negative amount, and that change passes back through AfterPowerAmountChanged, so max HP grows
 * again. _originalMaxHp is recorded once and caps that regrowth.
 */
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.Powers;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EVREVEL.Scripts.Relics;  
using Godot;

namespace EVREVEL.Scripts.Powers;

[RegisterPower]
public class Mlsxnl : ModPowerTemplate
{
    public override PowerType Type => PowerType.Debuff;
    public override PowerStackType StackType => PowerStackType.Counter;
    public override PowerAssetProfile AssetProfile => new PowerAssetProfile
    (
        "res://EVREVEL/ui/powers/mlsxnl.png",
        "res://EVREVEL/ui/powers/mlsxnl.png"
    );

    /// <summary>
    /// Applied once per stack to the creature node's scale, separate from the 0.9 used for HP and
    /// damage.
    /// </summary>
    private const float ShrinkVisualScale = 0.948683f;

    /// <summary>
    /// Picks the loader from the file extension, so a path ending in anything other than .mp3 or
    /// .wav plays nothing. The player frees itself through its Finished handler once playback ends.
    /// </summary>
    private void PlaySound(string soundPath)
    {
        AudioStream? sound = null;
        if (soundPath.EndsWith(".mp3"))
            sound = GD.Load<AudioStreamMP3>(soundPath);
        else if (soundPath.EndsWith(".wav"))
            sound = GD.Load<AudioStreamWav>(soundPath);

        if (sound != null)
        {
            var audioPlayer = new AudioStreamPlayer();
            audioPlayer.Stream = sound;
            audioPlayer.Finished += () => audioPlayer.QueueFree();
            NCombatRoom.Instance?.AddChildSafely(audioPlayer);
            audioPlayer.Play(0f);
        }
    }

    public override async Task AfterPowerAmountChanged(PlayerChoiceContext choiceContext, PowerModel power, decimal amount, Creature? applier, CardModel? cardSource)
    {
        if (power != this) return;
        // Runs after the change is applied, so Owner.MaxHp is still the value from before this
        // method rescales it. Because the field is set only once, later stack changes never move
        // the cap.
        if (!_originalMaxHp.HasValue && Amount > 0)
        {
            _originalMaxHp = Owner.MaxHp;
        }
        // The sound plays on every amount change of this power, including decreases and a zero
        // change.
        PlaySound("res://EVREVEL/sounds/mlsx.mp3");

        // amount is the change in stacks, not the new total, and it is truncated to an int. A zero
        // change stops here before any HP or visual update.
        int delta = (int)amount;
        if (delta == 0) return;

        // The fraction is taken before max HP changes so that current HP can be restored in
        // proportion afterwards.
        float hpPercent = (float)Owner.CurrentHp / Owner.MaxHp;
        
        decimal multiplier = 1m;
        int absDelta = Math.Abs(delta);
        // The factor compounds per stack. Gaining 2 stacks at 100 max HP gives 0.81 and floor(81)
        // = 81. Losing those 2 stacks later gives 81 × 1.2345679… = 99.999…, and the ceiling
        // brings it back to 100.
        for (int i = 0; i < absDelta; i++)
        {
            multiplier *= (delta > 0) ? 0.9m : 1.1111111111111111111111111111m;
        }

        int newMaxHp;
        if (delta > 0)
        {
            newMaxHp = (int)Math.Floor(Owner.MaxHp * multiplier);
        }
        else
        {
            newMaxHp = (int)Math.Ceiling(Owner.MaxHp * multiplier);
        }

        // Max HP is kept at 1 or more, and it never rises above the max HP recorded when the first
        // stacks arrived.
        if (newMaxHp < 1) newMaxHp = 1;
        if (_originalMaxHp.HasValue && newMaxHp > _originalMaxHp.Value)
        {
            newMaxHp = (int)_originalMaxHp.Value;
        }

        // With 45/100 HP and a new max of 81, the result is ceiling(36.45) = 37. The clamp catches
        // rounding that would exceed the new max.
        int newCurrentHp = (int)Math.Ceiling(newMaxHp * hpPercent);
        if (newCurrentHp > newMaxHp) newCurrentHp = newMaxHp;

        if (newMaxHp != Owner.MaxHp)
        {
            int hpDiff = newMaxHp - Owner.MaxHp;
            if (hpDiff > 0)
            {
                await CreatureCmd.GainMaxHp(Owner, hpDiff);
            }
            else
            {
                await CreatureCmd.LoseMaxHp(new ThrowingPlayerChoiceContext(), Owner, -hpDiff);
            }
        }

        // Owner.CurrentHp is read only after the max HP commands have run, so the correction is
        // measured from whatever HP those commands left.
        if (newCurrentHp != Owner.CurrentHp)
        {
            int healAmount = newCurrentHp - Owner.CurrentHp;
            if (healAmount > 0)
            {
                await CreatureCmd.Heal(Owner, healAmount, true);
            }
            else
            {
                // HP is lowered as damage flagged Unblockable and Unpowered, with no dealer or
                // card source.
                await CreatureCmd.Damage(new ThrowingPlayerChoiceContext(), Owner, -healAmount, ValueProp.Unblockable | ValueProp.Unpowered, null, null);
            }
        }

        
        // The scale is computed from the full stack count rather than from the change, so it is
        // absolute. At 0 stacks it returns to 1.0, tweened over 0.75.
        int newStacks = Amount;
        float visualScale = 1.0f;
        for (int i = 0; i < newStacks; i++)
        {
            visualScale *= ShrinkVisualScale;
        }
        NCreature? creatureNode = NCombatRoom.Instance?.GetCreatureNode(Owner);
        if (creatureNode != null)
        {
            creatureNode.ScaleTo(visualScale, 0.75);
        }
    }

    public override async Task AfterSideTurnEnd(PlayerChoiceContext choiceContext, CombatSide side, IEnumerable<Creature> participants)
    {
        if (side != Owner.Side) return;
        if (Amount > 0)
        {
            int currentStacks = Amount;
            // Halving rounds down: 5 stacks lose 3 and 1 stack loses 1. Because newStacks is
            // always smaller whenever Amount > 0, an apply happens at every end of the owner's
            // side turn.
            int newStacks = currentStacks / 2;
            if (newStacks < currentStacks)
            {
                int reduceAmount = currentStacks - newStacks;
                await PowerCmd.Apply<Mlsxnl>(choiceContext, Owner, -reduceAmount, Applier, null);
            }
        }
    }

    
    /// <summary>
    /// Null until the first positive stack change, and it then serves as the upper bound for max HP
    /// regrowth.
    /// </summary>
    private decimal? _originalMaxHp = null;

    private static readonly decimal ShrinkStatScale = 0.9m;

    /// <summary>
    /// Returns 0.9^Amount for powered attacks dealt by the owner, so 3 stacks give 0.729. Every
    /// other damage gets 1.0, which leaves it unchanged.
    /// </summary>
    public override decimal ModifyDamageMultiplicative(Creature? target, decimal amount, ValueProp props, Creature? dealer, CardModel? cardSource, MegaCrit.Sts2.Core.Entities.Cards.CardPlay? cardPlay)
    {
        if (dealer != Owner) return 1.0m;
        if (!props.IsPoweredAttack()) return 1.0m;

        int stacks = Amount;
        decimal multiplier = 1.0m;
        for (int i = 0; i < stacks; i++)
        {
            multiplier *= ShrinkStatScale;
        }
        return multiplier;
    }
}
