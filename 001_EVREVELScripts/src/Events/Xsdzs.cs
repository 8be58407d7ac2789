/*
 * Runs a branching event for players of EvrevelCharacter. The opening page offers to sell a map
 * for gold or to investigate it, and investigating leads through up to five more pages. Each
 * option handler either replaces the current page with SetEventState, passing the next options as
 * delegates to other handlers, or ends the event with SetEventFinished, so those option lists fix
 * the order of pages. Several paths read or change the owner's Mlyw relic, spending or resetting
 * StoredCurrentMana or raising MaxMana, and the reading path adds curses alongside upgraded rare
 * card rewards. All page text is looked up from localization keys built on the event's Id.Entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Context;

using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Localization;
using EVREVEL.Scripts.Cards;
using EVREVEL.Scripts.Relics;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Events;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Entities.Characters;
using MegaCrit.Sts2.Core.Entities.Gold;
using MegaCrit.Sts2.Core.Factories;
using MegaCrit.Sts2.Core.CardSelection;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Nodes.CommonUi;
using MegaCrit.Sts2.Core.Runs;
using Godot;
using EVREVEL.Scripts.Relics;
using STS2RitsuLib.Scaffolding.Content;
using STS2RitsuLib.Interop.AutoRegistration;

namespace EVREVEL.Scripts.Events
{
    [RegisterSharedEvent]
    public class Xsdzs : ModEventTemplate
    {
        public override EventAssetProfile? AssetProfile => new(
            InitialPortraitPath: "res://EVREVEL/ui/events/xsdzs.png");

        /// <summary>
        /// DynamicVars.Gold reads this GoldVar back in SellMap, so changing 233 here changes the
        /// payout there.
        /// </summary>
        protected override IEnumerable<DynamicVar> CanonicalVars =>
        [
            new GoldVar(233),
            new HealVar(10M)
        ];

        /// <summary>
        /// IsAllowed checks the whole run, not Owner, so in multiplayer the event can reach an
        /// owner who is not EvrevelCharacter; InvestigateMap handles that case.
        /// </summary>
        public override bool IsAllowed(IRunState runState)
        {
            // A null run state counts as not allowed. The event is offered only when at least one
            // player in the run plays EvrevelCharacter.
            return runState?.Players.Any(p => p.Character is EvrevelCharacter) ?? false;
        }

        /// <summary>
        /// Runs as the event opens and passes 37 to UnlockCg on the owner's Mlyw relic; if Owner or
        /// the relic is null, nothing happens.
        /// </summary>
        public override async Task AfterEventStarted()
        {
            var relic = Owner?.GetRelic<Mlyw>();
            relic?.UnlockCg(37);
            await Task.CompletedTask;
        }

        protected override  IReadOnlyList<EventOption> GenerateInitialOptions()
        {
            return
            [
                new(this, SellMap, InitialOptionKey("SELL_MAP")),
                new(this, InvestigateMap, InitialOptionKey("INVESTIGATE_MAP"))
            ];
        }
        private async Task SellMap()
        {
            if (Owner == null) return;
            
            // BaseValue is a decimal and GainGold takes an int, hence the cast; with the declared
            // var this pays 233 gold.
            await PlayerCmd.GainGold((int)DynamicVars.Gold.BaseValue, Owner);
            
            SetEventFinished(L10NLookup($"{Id.Entry}.pages.SELL_MAP_END.description"));
        }

        private async Task InvestigateMap()
        {
            if (Owner == null) return;
            // An owner of another character is sent to the NOT_EVREVEL page, which ends the event
            // with no reward and no cost.
            if (Owner.Character is not EvrevelCharacter)
            {
                SetEventFinished(L10NLookup($"{Id.Entry}.pages.NOT_EVREVEL.description"));
                return;
            }
            // EnterLibrary skips the tea branch. BuyTea and RobTea each grant Mlsmlnj on success,
            // or show a page whose only option is EnterLibrary on failure.
            SetEventState( 
                description: L10NLookup($"{Id.Entry}.pages.PHASE2.description"),
                options: 
                [
                    new (this, EnterLibrary, ModOptionKey("PHASE2", "ENTER")),
                    new (this, BuyTea,       ModOptionKey("PHASE2", "BUY_TEA")),
                    new (this, RobTea,       ModOptionKey("PHASE2", "ROB_TEA"))
                ]
            );
        }

        private async Task EnterLibrary()
        {
            // Builds the same Phase 3 page as ContinueToPhase3. It is reached from Phase 2
            // directly or from a failed tea attempt.
            SetEventState(
                description: L10NLookup($"{Id.Entry}.pages.PHASE3.description"),
                options:
                [
                    new (this, DestroyBook, ModOptionKey("PHASE3", "DESTROY")),
                    new (this, ReadBook,    ModOptionKey("PHASE3", "READ"))
                ]
            );
        }
        private async Task BuyTea()
        {
            if (Owner == null) return;

            // With 49 gold the purchase fails and no gold is taken; with 50 or more, exactly 50 is
            // spent.
            if (Owner.Gold < 50)
            {
                SetEventState(
                    description: L10NLookup($"{Id.Entry}.pages.BUY_TEA_NO_GOLD.description"),
                    options: [new (this, EnterLibrary, ModOptionKey("BUY_TEA_FAIL", "ENTER"))]
                );
                return;
            }

            // Gold is taken before the relic is obtained, and the loss is recorded as
            // GoldLossType.Spent.
            await PlayerCmd.LoseGold(50, Owner, GoldLossType.Spent);
            await RelicCmd.Obtain<Mlsmlnj>(Owner);

            SetEventState(
                description: L10NLookup($"{Id.Entry}.pages.BUY_TEA_SUCCESS.description"),
                options: [new (this, ContinueToPhase3, ModOptionKey("BUY_TEA_SUCCESS", "CONTINUE"))]
            );
        }

        private async Task RobTea()
        {
            if (Owner == null) return;

            var relic = Owner.GetRelic<Mlyw>();

            // A missing Mlyw relic is treated the same as too little mana, so both lead to the
            // ROB_TEA_NO_MANA page.
            if (relic == null || relic.StoredCurrentMana < 5)
            {
                SetEventState(
                    description: L10NLookup($"{Id.Entry}.pages.ROB_TEA_NO_MANA.description"),
                    options: [new (this, EnterLibrary, ModOptionKey("ROB_TEA_FAIL", "ENTER"))]
                );
                return;
            }

            // The relic field is changed directly: 12 stored mana becomes 7. The relic granted is
            // the same Mlsmlnj that BuyTea sells.
            relic.StoredCurrentMana -= 5;
            await RelicCmd.Obtain<Mlsmlnj>(Owner);

            SetEventState(
                description: L10NLookup($"{Id.Entry}.pages.ROB_TEA_SUCCESS.description"),
                options: [new (this, ContinueToPhase3, ModOptionKey("ROB_TEA_SUCCESS", "CONTINUE"))]
            );
        }

        /// <summary>
        /// Reached only after a successful BuyTea or RobTea.
        /// </summary>
        private async Task ContinueToPhase3()
        {
            SetEventState(
                description: L10NLookup($"{Id.Entry}.pages.PHASE3.description"),
                options:
                [
                    new (this, DestroyBook, ModOptionKey("PHASE3", "DESTROY")),
                    new (this, ReadBook,    ModOptionKey("PHASE3", "READ"))
                ]
            );
        }

        private async Task DestroyBook()
        {
            if (Owner == null) return;

            // Without a Mlyw relic the event still ends on DESTROY_END with no change. Otherwise
            // stored mana drops to 0 and MaxMana rises by 15, for example from 30 to 45.
            var relic = Owner.GetRelic<Mlyw>();
            if (relic != null) relic.StoredCurrentMana = 0;
            if (relic != null) relic.MaxMana += 15;

            SetEventFinished(L10NLookup($"{Id.Entry}.pages.DESTROY_END.description"));
        }
        
        private async Task ReadBook()
        {
            if (Owner == null) return;

            // Both Mlcsyq2 copies are added before the Phase 4 choice, so they stay in the deck
            // whichever option follows.
            await CardPileCmd.AddCurseToDeck<Mlcsyq2>(Owner);
            await CardPileCmd.AddCurseToDeck<Mlcsyq2>(Owner);

            SetEventState(
                description: L10NLookup($"{Id.Entry}.pages.PHASE4.description"),
                options:
                [
                    new (this, StopReading,     ModOptionKey("PHASE4", "STOP")),
                    new (this, ContinueReading, ModOptionKey("PHASE4", "CONTINUE"))
                ]
            );
        }

        private async Task StopReading()
        {
            if (Owner == null) return;

            // Both StopReading and ContinueReading give this same curse and reward. Continuing
            // then adds the Phase 5 page.
            await AddMlcsyq1AndRareReward();

            SetEventFinished(L10NLookup($"{Id.Entry}.pages.STOP_END.description"));
        }

        private async Task ContinueReading()
        {
            if (Owner == null) return;

            await AddMlcsyq1AndRareReward();

            SetEventState(
                description: L10NLookup($"{Id.Entry}.pages.PHASE5.description"),
                options: [new (this, FinalAccept, ModOptionKey("PHASE5", "ACCEPT"))]
            );
        }

        /// <summary>
        /// Adds one Mlcsyq1 curse, then offers three upgraded rare cards from the owner's character
        /// pool and adds the chosen cards to the deck.
        /// </summary>
        private async Task AddMlcsyq1AndRareReward()
        {
            if (Owner == null) return;

            await CardPileCmd.AddCurseToDeck<Mlcsyq1>(Owner);

            // The filter leaves only cards of CardRarity.Rare from Owner.Character.CardPool, with
            // uniform odds among them.
            var cardOptions = CardCreationOptions.ForNonCombatWithUniformOdds(
                new[] { Owner.Character.CardPool },
                filter: c => c.Rarity == CardRarity.Rare
            );

            // ToList fixes the three reward objects, so the cards upgraded below are the same ones
            // shown in the grid.
            var rewards = CardFactory.CreateForReward(Owner, 3, cardOptions).ToList();

            foreach (var reward in rewards)
                CardCmd.Upgrade(reward.Card, CardPreviewStyle.EventLayout);

            // CardSelectorPrefs takes 1 along with the PHASE4.selectionPrompt text; the returned
            // cards are the ones added below.
            var selected = await CardSelectCmd.FromSimpleGridForRewards(
                new BlockingPlayerChoiceContext(),
                rewards,
                Owner,
                new CardSelectorPrefs(L10NLookup($"{Id.Entry}.pages.PHASE4.selectionPrompt"), 1)
            );

            // Each chosen card goes to PileType.Deck, and the card returned by CardPileCmd.Add is
            // the one previewed.
            foreach (var card in selected)
                CardCmd.PreviewCardPileAdd(await CardPileCmd.Add(card, PileType.Deck), 1.2f, CardPreviewStyle.EventLayout);
        }

        private async Task FinalAccept()
        {
            if (Owner == null) return;

            // By the time this runs, the reading path has added two Mlcsyq2, one Mlcsyq1 and now
            // Mlsqsj03, plus the relic Mlwxsj.
            await CardPileCmd.AddCurseToDeck<Mlsqsj03>(Owner);
            await RelicCmd.Obtain<Mlwxsj>(Owner);

            SetEventFinished(L10NLookup($"{Id.Entry}.pages.FINAL_END.description"));
        }
    }

}
