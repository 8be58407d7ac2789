/*
 * Defines a curse card with cost -1 and event rarity whose choice effect raises the attack bonus
 * on the owner's Mlsgsj relic by one. If the relic is already owned, the existing instance is
 * reused; otherwise it is obtained first. Repeated choices therefore stack on a single relic
 * instead of adding copies.
 */
using System.Collections.Generic;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Relics;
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
    public class Mlwb06 : ModCardTemplate, IChoosable
    {
        public override CardAssetProfile AssetProfile => new(
            PortraitPath: "res://EVREVEL/ui/cards/mlwb06.png",
            FramePath: "res://EVREVEL/ui/kakuang/wbk.png"
        );

        public override int MaxUpgradeLevel => 0;
        public override bool CanBeGeneratedInCombat => false;

        protected override IEnumerable<DynamicVar> CanonicalVars => [];

        public Mlwb06() : base(-1, CardType.Curse, CardRarity.Event, TargetType.Self, false) { }

        public async Task OnChosen()
        {
            await CreatureCmd.TriggerAnim(Owner.Creature, "cast", Owner.Character.CastAnimDelay);

            // 检查是否已拥有 Mlsgsj 遗物
            var existingRelic = Owner.GetRelic<Mlsgsj>();
            // When the relic is already owned, 1 is added to its current bonus; for example, a
            // bonus of 2 becomes 3.
            if (existingRelic != null)
            {
                existingRelic.AddAttackBonus(1);
            }
            else
            {
                // 赋予 Mlsgsj 遗物
                var newRelic = await RelicCmd.Obtain<Mlsgsj>(Owner);
                // Obtain may return null, and then no bonus is applied. A freshly obtained relic
                // gets 1 added to whatever bonus it starts with.
                if (newRelic != null)
                {
                    newRelic.AddAttackBonus(1);
                }
            }
        }
    }
}
