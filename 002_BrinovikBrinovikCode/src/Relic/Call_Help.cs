/*
 * A one-use relic for the Brinovik pool that keeps its owner alive once. After that it heals the
 * owner for a share of max HP and puts a generated Help_Call card into the hand. The saved WasUsed
 * flag ties these together. It makes ShouldDieLate stop giving the owner's creature a reprieve,
 * and it marks the relic as used.
 */
using System.Linq;
using BaseLib.Utils;
using Brinovik.BrinovikCode.Charaters;
using Brinovik.BrinovikCode.Cards.Token;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.Entities.Relics;
using MegaCrit.Sts2.Core.Factories;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.ValueProps;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Saves.Runs;
namespace Brinovik.BrinovikCode.Relic;

[Pool(typeof(BrinovikRelicPool))]
public class Call_Help : BrinovikRelics
{
    public override RelicRarity Rarity => RelicRarity.Event;

    public override string PackedIconPath => "res://Brinovik/Images/Relics/CallHelp.png";
    protected override string PackedIconOutlinePath => "res://Brinovik/Images/Relics/CallHelp.png";
    protected override string BigIconPath => "res://Brinovik/Images/Relics/CallHelp.png";

    protected override IEnumerable<DynamicVar> CanonicalVars => new[] { new HealVar(10) };

    protected override IEnumerable<IHoverTip> ExtraHoverTips => new List<IHoverTip>
    {
        HoverTipFactory.FromCard<Help_Call>()
    };

    /// <summary>
    /// The backing field is read by IsUsedUp and written only through WasUsed, so the status update
    /// in the setter always runs.
    /// </summary>
    private bool _wasUsed;
    public override bool IsUsedUp => _wasUsed;

    [SavedProperty]
    public bool WasUsed
    {
        get => _wasUsed;
        set
        {
            AssertMutable();
            _wasUsed = value;
            // Only a true value changes Status; setting false clears the flag but leaves Status as
            // it was.
            if (IsUsedUp) Status = RelicStatus.Used;
        }
    }

    public override bool ShouldDieLate(Creature creature)
    {
        // Only the owner's creature, and only while the relic is unused, gets false here; every
        // other creature and every later death returns true.
        if (creature != Owner.Creature) return true;
        if (WasUsed) return true;
        return false;
    }

    public override async Task AfterPreventingDeath(Creature creature)
    {
        Flash();
        WasUsed = true;

        // The HealVar value is a percentage: 10 becomes 0.10, so a max HP of 75 heals 7.5. A max
        // HP of 5 gives 0.5, which the floor of 1 raises to 1.
        decimal healPercent = DynamicVars.Heal.BaseValue / 100m;
        decimal healAmount = Math.Max(1m, creature.MaxHp * healPercent);
        await CreatureCmd.Heal(creature, healAmount);

        var helpCallPrototype = ModelDb.Card<Help_Call>();
        // The card is drawn from a one-item candidate list using the combat card-generation RNG,
        // and the single result is added to the hand.
        var helpCall = CardFactory.GetDistinctForCombat(
            Owner,
            new[] { helpCallPrototype },
            1,
            Owner.RunState.Rng.CombatCardGeneration).First();
        await CardPileCmd.AddGeneratedCardToCombat(helpCall, PileType.Hand, Owner);
    }
}
