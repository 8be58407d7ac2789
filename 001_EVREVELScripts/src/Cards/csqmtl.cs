/*
 * Defines a rare two-energy skill, gated by EVREVELAct3Epoch, that lets the player discard a few
 * cards, draws 4, and ruptures unless a Cspy card was among the discards. Its energy cost is
 * recalculated from the owner's Mlyq stacks whenever the card enters combat or is drawn, whenever
 * any Mlyq amount changes, and whenever the owner plays another card. The GrantedFreeByCscsyj flag
 * overrides that calculation with a cost of 0 until the card is played, and OnPlay clears the
 * flag. The discard cap starts at 3 and the upgrade raises it to 5.
 */
using System;
using Godot;
using MegaCrit.Sts2.Core.CardSelection;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Saves.Runs;
using MegaCrit.Sts2.Core.Models.Timeline;
using EVREVEL.Scripts.DynamicVars;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Timeline;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Localization;
using STS2RitsuLib.Scaffolding.Content;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace EVREVEL.Scripts.Cards
{
    [RegisterCard(typeof(EvrevelCardPool))]
    [RequireEpoch(typeof(EVREVELAct3Epoch))]
    public class Csqmtl : ModCardTemplate
    {
        private const int BaseEnergyCost = 2;
        /// <summary>
        /// Used both for the CardsVar shown in text and for the actual draw in OnPlay.
        /// </summary>
        private const int DrawCount = 4;

        private int _maxUpgradeLevel = 1;
        [SavedProperty]
        public int SavedMaxUpgradeLevel
        {
            get => _maxUpgradeLevel;
            set => _maxUpgradeLevel = value;
        }
        public override int MaxUpgradeLevel => _maxUpgradeLevel;
        /// <summary>
        /// While true, RefreshCost pins the cost to 0 this turn or until played and skips the Mlyq
        /// formula.
        /// </summary>
        public bool GrantedFreeByCscsyj { get; set; }
        public void SetMaxUpgradeLevel(int value)
        {
            _maxUpgradeLevel = value;
        }
        /// <summary>
        /// OnPlay and OnUpgrade read the discard cap from this set by the key "EVREVEL-Bsjs".
        /// </summary>
        protected override IEnumerable<DynamicVar> CanonicalVars =>
        [
            new CardsVar(DrawCount),
            new BsjsVar(3),
            new EdbhVar(ResolveExhaustTotalCount)
        ];
        public override IEnumerable<CardKeyword> CanonicalKeywords => [MyKeywords.Cspy];
        public override CardAssetProfile AssetProfile => new(
            PortraitPath: "res://EVREVEL/ui/cards/csqmtl.png",
            FramePath: "res://EVREVEL/ui/kakuang/skill.png",
            OverlayScenePath: "res://EVREVEL/scenes/cards/overlays/cspy.tscn"
        );
        private const int ResolveExhaustTotalCount = 4;

        /// <summary>
        /// Discarding at least one Cspy card is enough to skip the rupture.
        /// </summary>
        private const int ResolveRequiredCspyCount = 1;

        public Csqmtl()
            : base(BaseEnergyCost, CardType.Skill, CardRarity.Rare, TargetType.Self)
        {
        }

        /// <summary>
        /// Public entry to RefreshCost, for code that puts this card into the hand by generation
        /// rather than by drawing.
        /// </summary>
        public void RefreshCostAfterGeneratedToHand()
        {
            RefreshCost();
        }

        /// <summary>
        /// Only reacts when the entering card is this one, so its cost is set as soon as it joins
        /// combat.
        /// </summary>
        public override Task AfterCardEnteredCombat(CardModel card)
        {
            if (card == this) RefreshCost();
            return Task.CompletedTask;
        }

        public override Task AfterCardDrawn(PlayerChoiceContext choiceContext, CardModel card, bool fromHandDraw)
        {
            if (card == this) RefreshCost();
            return Task.CompletedTask;
        }

        public override Task AfterPowerAmountChanged(
            PlayerChoiceContext choiceContext,
            PowerModel power,
            decimal amount,
            Creature? applier,
            CardModel? cardSource)
        {
            // Matches Mlyq changes on any creature; RefreshCost re-reads the owner's amount, so
            // changes on others just recompute the same value.
            if (power is EVREVEL.Scripts.Powers.Mlyq)
                RefreshCost();
            return Task.CompletedTask;
        }

        public override Task AfterCardPlayed(PlayerChoiceContext context, CardPlay cardPlay)
        {
            // Other cards played by the same owner trigger a recompute, but playing this card
            // itself does not.
            if (cardPlay.Card.Owner == Owner && cardPlay.Card != this)
                RefreshCost();
            return Task.CompletedTask;
        }

        protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
        {
            await CreatureCmd.TriggerAnim(
                Owner.Creature,
                "Cast",
                Owner.Character.CastAnimDelay
            );

            PlayCastSound();

            // Cleared before anything else, so later refreshes fall back to the Mlyq-based cost.
            GrantedFreeByCscsyj = false;
            var handPile = PileType.Hand.GetPile(Owner);
            int maxDiscardCount = (int)DynamicVars["EVREVEL-Bsjs"].BaseValue;
            // The cap is limited by hand size: with 2 cards in hand and a cap of 3, at most 2 can
            // be chosen.
            int selectableCount = Math.Min(maxDiscardCount, handPile.Cards.Count);
            int discardedCspyCount = 0;

            // With an empty hand nothing is discarded, so the draw happens and the rupture
            // follows, because 0 is below 1.
            if (selectableCount > 0)
            {
                // A minCount of 0 lets the player confirm without discarding, which leads to the
                // rupture.
                var prefs = new CardSelectorPrefs(
                    CardSelectorPrefs.DiscardSelectionPrompt,
                    minCount: 0,
                    maxCount: selectableCount);

                var selectedCards = await CardSelectCmd.FromHandForDiscard(
                    choiceContext,
                    Owner,
                    prefs,
                    null,
                    this);

                // Cspy cards are counted before the discard, while the selection is still intact.
                foreach (var card in selectedCards)
                {
                    if (HasCspyKeyword(card))
                        discardedCspyCount++;
                }

                if (selectedCards.Any())
                {
                    await CardCmd.Discard(choiceContext, selectedCards);
                }
            }

            // The draw always happens, after any discard, whatever was selected.
            await CardPileCmd.Draw(choiceContext, DrawCount, Owner);

            if (discardedCspyCount < ResolveRequiredCspyCount)
            {
                await RuptureHelper.TriggerRupture(
                    choiceContext,
                    Owner,
                    ResolveExhaustTotalCount,
                    this);
            }
        }


        protected override void OnUpgrade()
        {
            // Raises the discard cap from 3 to 5; the draw count is not changed.
            DynamicVars["EVREVEL-Bsjs"].UpgradeValueBy(2);
        }

        /// <summary>
        /// Integer division gives 1 energy off per 2 stacks: 0–1 stacks cost 2, 2–3 cost 1, and 4
        /// or more cost 0. The clamp also caps the cost at 2, so a negative amount (for example -2,
        /// giving a reduction of -1) cannot raise it to 3.
        /// </summary>
        private int GetCostByCurrentYq()
        {
            int mlyqAmount = Owner.Creature.GetPowerAmount<EVREVEL.Scripts.Powers.Mlyq>();

            // 每 2 层减少 1 费
            int reduction = mlyqAmount / 2;

            return Math.Clamp(BaseEnergyCost - reduction, 0, BaseEnergyCost);
        }

        private void RefreshCost()
        {
            // Guards calls made before the card has an owner or creature, such as the entry and
            // play hooks firing on an unowned card.
            if (Owner == null || Owner.Creature == null)
                return;

            if (GrantedFreeByCscsyj)
            {
                EnergyCost.SetThisTurnOrUntilPlayed(0);
                return;
            }

            // The reduction lasts only this turn, which is why the hooks above reapply it on every
            // relevant event.
            EnergyCost.SetThisTurn(GetCostByCurrentYq());
        }

        /// <summary>
        /// Checks both the canonical and the current keyword sets, so a Cspy keyword added at
        /// runtime also counts toward avoiding the rupture.
        /// </summary>
        private static bool HasCspyKeyword(CardModel card)
        {
            return card.CanonicalKeywords?.Contains(MyKeywords.Cspy) == true
                || (card.Keywords is not null && card.Keywords.Contains(MyKeywords.Cspy));
        }

        private static void PlayCastSound()
        {
            var stream = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mledsf.mp3");
            if (stream is null) return;

            var player = new AudioStreamPlayer
            {
                Stream = stream
            };

            player.Finished += player.QueueFree;

            // The sound node is parented to the combat room when one exists, and it frees itself
            // after playback.
            NCombatRoom.Instance?.AddChildSafely(player);
            player.Play();
        }
    }
}
