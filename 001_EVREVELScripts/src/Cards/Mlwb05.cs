/*
 * Defines a curse card with cost -1 and event rarity whose choice effect plays the owner's cast
 * animation and then grants a random amount of gold. The amount comes from the run's shuffle RNG
 * rather than a fresh generator.
 */
using System.Collections.Generic;
using EVREVEL.Scripts.Pools;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Characters;
using MegaCrit.Sts2.Core.Models.Monsters.KnowledgeDemon;
using MegaCrit.Sts2.Core.TestSupport;
using MegaCrit.Sts2.Core.ValueProps;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Cards
{
    [RegisterCard(typeof(EvrevelCardPool))]
    public class Mlwb05 : ModCardTemplate, IChoosable
    {
        public override CardAssetProfile AssetProfile => new(
            PortraitPath: "res://EVREVEL/ui/cards/mlwb05.png",
            FramePath: "res://EVREVEL/ui/kakuang/wbk.png"
        );

        /// <summary>
        /// With no upgrade levels and exclusion from in-combat generation, this card cannot be
        /// upgraded or created by combat effects.
        /// </summary>
        public override int MaxUpgradeLevel => 0;
        public override bool CanBeGeneratedInCombat => false;

        protected override IEnumerable<DynamicVar> CanonicalVars => [];

        public Mlwb05() : base(-1, CardType.Curse, CardRarity.Event, TargetType.Self, false) { }

        public async Task OnChosen()
        {
            await CreatureCmd.TriggerAnim(Owner.Creature, "cast", Owner.Character.CastAnimDelay);

            var rng = Owner.RunState.Rng.Shuffle;
            // The bounds 80 and 111 are passed as given. The value is drawn before the test-mode
            // check, so the RNG advances either way.
            var goldAmount = rng.NextInt(80, 111);

            // Only the sound depends on test mode; the gold below is granted in both cases.
            if (TestMode.IsOff)
            {
                SfxCmd.Play("event:/sfx/ui/gold_gain");
            }
            await PlayerCmd.GainGold(goldAmount, Owner);
        }
    }
}
