/*
 * Event relic that costs one max energy and gives rewards when Mlcf cards are exhausted. Each
 * exhaust of an owner's card whose canonical keywords include Mlcf raises the saved EVREVEL_Stacks
 * counter, up to 50, and grants heal, block and mana. ModifyMaxEnergy keeps applying the energy
 * penalty until the counter reaches 50.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using System.Threading.Tasks;

using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.Entities.Relics;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.Nodes;
using MegaCrit.Sts2.Core.Nodes.Cards.Holders;
using MegaCrit.Sts2.Core.Nodes.Rewards;
using MegaCrit.Sts2.Core.Rooms;
using MegaCrit.Sts2.Core.Saves.Runs;
using MegaCrit.Sts2.Core.ValueProps;

using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using STS2RitsuLib.Common;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Relics;

[RegisterRelic(typeof(EvrevelRelicPool))]
public class Mlccss : ModRelicTemplate
{
    /// <summary>
    /// Cap for EVREVEL_Stacks; reaching it also lifts the energy penalty.
    /// </summary>
    private const int MaxStacks = 50;

    /// <summary>
    /// Saved with the run, so progress toward the cap persists; it is shown as the relic counter.
    /// </summary>
    [SavedProperty]
    public int EVREVEL_Stacks { get; set; } = 0;

    public override RelicRarity Rarity => RelicRarity.Event;

    public override bool ShowCounter => true;

    public override int DisplayAmount => EVREVEL_Stacks;

    protected override IEnumerable<DynamicVar> CanonicalVars
    {
        get
        {
            // EnergyVar(-1) is added to max energy while below the cap, so it acts as a penalty.
            return new DynamicVar[]
            {
                new HealVar(1m),
                new BlockVar(2m, ValueProp.Unpowered),
                new DynamicVar("ManaTurnGain", 3m),
                new EnergyVar(-1) 
            };
        }
    }

    public override RelicAssetProfile AssetProfile => new(
        IconPath: "res://EVREVEL/ui/relics/mlccss.png",
        IconOutlinePath: "res://EVREVEL/ui/relics/mlccss.png",
        PackedIconPath: "res://EVREVEL/ui/relics/mlccss.png"
    );

    /// <summary>
    /// E.g. a base of 3 max energy becomes 2 at 49 stacks and stays 3 at 50.
    /// </summary>
    public override decimal ModifyMaxEnergy(Player player, decimal amount)
    {
        if (player != Owner)
            return amount;

        if (EVREVEL_Stacks >= MaxStacks)
            return amount;

        return amount + DynamicVars.Energy.IntValue;
    }

    public override async Task AfterCardExhausted(PlayerChoiceContext choiceContext, CardModel card, bool _)
    {
        // Cards with null canonical keywords are ignored.
        if (card.Owner == Owner && card.CanonicalKeywords != null && card.CanonicalKeywords.Contains(MyKeywords.Mlcf))
        {
            // Stacks stop at 50, but the heal, block and mana below still fire on every qualifying
            // exhaust.
            if (EVREVEL_Stacks < MaxStacks)
            {
                EVREVEL_Stacks++;
                // Refreshes the counter shown from DisplayAmount.
                InvokeDisplayAmountChanged();
            }

            Flash();

            // In order: heal 1, then 2 unpowered block, then 3 mana (truncated to an int).
            await CreatureCmd.Heal(Owner.Creature, DynamicVars.Heal.BaseValue, true);
            await CreatureCmd.GainBlock(Owner.Creature, DynamicVars.Block, null, false);
            await ManaConstants.GainMana(Owner, (int)DynamicVars["ManaTurnGain"].BaseValue);
        }
    }
}
