/*
 * A zero-cost basic Power, hidden from the card library and not upgradable, that swaps one of the
 * owner's relics for its paired counterpart when played. OnPlay first reads the owner's current
 * mana from the secondary resource. It then checks four relic types in a fixed order and acts only
 * on the first one found: Mfsnfz and Mfsnfzfy trade places, and so do Mfsnfzsj and Mfsnfzsjfy. The
 * replacement relic receives the mana value for its display before it is put in place. If the card
 * is still in hand at the end of a turn, it exhausts itself and is then taken out of the combat.
 */
using Godot;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Relics;
using EVREVEL.Scripts.Timeline;
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Characters;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Nodes.Vfx.Backgrounds;
using MegaCrit.Sts2.Core.Saves.Runs;
using MegaCrit.Sts2.Core.ValueProps;
using STS2RitsuLib.Combat.SecondaryResources;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EVREVEL.Scripts.Cards
{
    [RegisterCard(typeof(EvrevelCardPool))]
    public class Mlywcs : ModCardTemplate
    {
        private const int energyCost = 0;
        private const CardType type = CardType.Power;
        private const CardRarity rarity = CardRarity.Basic;
        private const TargetType targetType = TargetType.Self;
        private const bool shouldShowInCardLibrary = false;

        public override int MaxUpgradeLevel => 0;

        protected override IEnumerable<DynamicVar> CanonicalVars => new DynamicVar[] { };

        public override CardAssetProfile AssetProfile => new(
            "res://EVREVEL/ui/cards/mlywcs.png", FramePath: GetFramePathByType());

        private string GetFramePathByType()
        {
            CardType cardType = CardType.Power;
            return cardType switch
            {
                CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
                CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
                CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
                _ => CustomFramePath ?? string.Empty
            };
        }

        public Mlywcs() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary) { }

        /// <summary>
        /// Paired with the OnTurnEndInHand override below.
        /// </summary>
        public override bool HasTurnEndInHandEffect => true;

        private int GetCurrentMana()
        {
            // Without an owner there is no resource to read, so mana counts as 0.
            if (Owner == null)
                return 0;
            return SecondaryResourceCmd.Get(Owner, ManaConstants.FullId);
        }

        protected override async Task OnTurnEndInHand(PlayerChoiceContext choiceContext)
        {
            await CardCmd.Exhaust(choiceContext, this);
            // The card is removed from combat only when the exhaust actually put it in the exhaust
            // pile. If it ended up anywhere else, it stays there.
            if (Pile?.Type == PileType.Exhaust)
            {
                await CardPileCmd.RemoveFromCombat(this);
            }
        }

        protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
        {
            if (Owner == null)
                return;

            // Mana is read once, before any relic is swapped, and that same value is passed to
            // whichever relic replaces the old one.
            int currentMana = GetCurrentMana();

            // Each branch returns after handling its relic. An owner holding several of these
            // relics therefore has only the first match in this order swapped.
            var chargeRelic = Owner.GetRelic<Mfsnfz>();
            if (chargeRelic != null)
            {
                // A fresh mutable copy is taken from the model database. If the cast fails,
                // nothing is replaced, but the method still returns without trying the later relic
                // types.
                var newRelic = ModelDb.Relic<Mfsnfzfy>().ToMutable() as Mfsnfzfy;
                if (newRelic != null)
                {
                    newRelic.UpdateDisplayFromPower(currentMana);
                    await RelicCmd.Replace(chargeRelic, newRelic);
                }
                return;
            }

            // Reverses the branch above, so playing the card twice in a row restores the relic the
            // owner started with.
            var defenseRelic = Owner.GetRelic<Mfsnfzfy>();
            if (defenseRelic != null)
            {
                var newRelic = ModelDb.Relic<Mfsnfz>().ToMutable() as Mfsnfz;
                if (newRelic != null)
                {
                    newRelic.UpdateDisplayFromPower(currentMana);
                    await RelicCmd.Replace(defenseRelic, newRelic);
                }
                return;
            }

            var chargeUpgradedRelic = Owner.GetRelic<Mfsnfzsj>();
            if (chargeUpgradedRelic != null)
            {
                var newRelic = ModelDb.Relic<Mfsnfzsjfy>().ToMutable() as Mfsnfzsjfy;
                if (newRelic != null)
                {
                    newRelic.UpdateDisplayFromPower(currentMana);
                    await RelicCmd.Replace(chargeUpgradedRelic, newRelic);
                }
                return;
            }

            // If the owner holds none of the four relics, every check falls through and playing
            // the card changes no relic.
            var defenseUpgradedRelic = Owner.GetRelic<Mfsnfzsjfy>();
            if (defenseUpgradedRelic != null)
            {
                var newRelic = ModelDb.Relic<Mfsnfzsj>().ToMutable() as Mfsnfzsj;
                if (newRelic != null)
                {
                    newRelic.UpdateDisplayFromPower(currentMana);
                    await RelicCmd.Replace(defenseUpgradedRelic, newRelic);
                }
                return;
            }
        }
    }
}
