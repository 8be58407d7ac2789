/*
 * Runs a branching event that is offered only while an Evrevel character is in the run and the act
 * index is below 3. Leaving tries to procure a GhostInAJar potion. Going deeper spends one unit of
 * mana stored on the Mlyw relic and opens a chain of pages, where each handler either ends the
 * event or calls SetEventState with the next page's options. Pushing through every page piles up
 * rewards: three Mlcsyq2 curses, an upgraded Mldjlx, then the Mlzzyd relic and an Mlcsyq1 curse.
 * Fleeing earlier ends the event with less. Every handler returns early when Owner is null, which
 * leaves the current page unchanged.
 */
using System.Linq;
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Events;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Potions;
using MegaCrit.Sts2.Core.Nodes.CommonUi;
using MegaCrit.Sts2.Core.Rooms;
using MegaCrit.Sts2.Core.Runs;
using EVREVEL.Scripts.Cards;
using EVREVEL.Scripts.Relics;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Events
{
    [RegisterSharedEvent]
    public class Mlgyjz : ModEventTemplate
    {
        /// <summary>
        /// There is no background scene, so the event art comes only from this layout image path.
        /// </summary>
        public override EventAssetProfile AssetProfile => new(
            BackgroundScenePath: null,
            Layout: "res://EVREVEL/ui/events/mlgyjz.png");

        protected override IEnumerable<DynamicVar> CanonicalVars => [];

        /// <summary>
        /// Players are checked as a group: one Evrevel character anywhere in the run is enough, so
        /// the owner may still be a different character. That is why GoDeep checks again.
        /// CurrentActIndex must be below 3, so 2 passes and 3 fails, and a null run state always
        /// disallows the event.
        /// </summary>
        public override bool IsAllowed(IRunState runState)
        {
            if (runState == null) return false;
            return runState.Players.Any(p => p.Character is EvrevelCharacter)
                   && runState.CurrentActIndex < 3;
        }

        /// <summary>
        /// This has an effect only when the owner holds Mlyw. With no owner or no relic, the
        /// null-conditional calls are skipped, and the method finishes without any real await.
        /// </summary>
        public override async Task AfterEventStarted()
        {
            var relic = Owner?.GetRelic<Mlyw>();
            relic?.UnlockCg(33);
            await Task.CompletedTask;
        }

        /// <summary>
        /// Both opening options are built fresh on each call, and their text keys come from
        /// InitialOptionKey.
        /// </summary>
        protected override IReadOnlyList<EventOption> GenerateInitialOptions() =>
        [
            new EventOption(
                this,
                TakeAndLeave,
                InitialOptionKey("TAKE_AND_LEAVE")),
            new EventOption(
                this,
                GoDeep,
                InitialOptionKey("GO_DEEP"))
        ];

        private async Task TakeAndLeave()
        {
            // A null owner returns before any reward, so no potion is offered and the event is not
            // marked finished.
            if (Owner == null) return;

            // 拿1瓶鬼灵罐
            await PotionCmd.TryToProcure<GhostInAJar>(Owner);

            SetEventFinished(L10NLookup(Id.Entry + ".pages.TAKE_AND_LEAVE.description"));
        }

        private async Task GoDeep()
        {
            // Every branch below either finishes the event or replaces the page, so the player
            // never stays on the opening page after a valid choice.
            if (Owner == null) return;

            // 检查是否是MFM角色
            bool isEvrevelCharacter = Owner.Character is EvrevelCharacter;
            if (!isEvrevelCharacter)
            {
                SetEventFinished(L10NLookup(Id.Entry + ".pages.NOT_EVREVEL.description"));
                return;
            }

            // 检查是否有足够的蓝量
            var storageRelic = Owner.GetRelic<Mlyw>();
            // A missing Mlyw relic counts the same as 0 mana. The check comes before the deduction
            // and the page change, so 1 stored mana passes and drops to 0, while 0 ends the event
            // at no cost.
            if (storageRelic == null || storageRelic.StoredCurrentMana < 1)
            {
                SetEventFinished(L10NLookup(Id.Entry + ".pages.NOT_ENOUGH_MANA.description"));
                return;
            }

            // 扣除1x蓝量
            storageRelic.StoredCurrentMana -= 1;

            // 进2阶段：拿铸造宝剑还是诅咒之剑
            SetEventState(
                L10NLookup(Id.Entry + ".pages.PHASE2.description"),
                [
                    new EventOption(
                        this,
                        TakeGoodSword,
                        ModOptionKey("PHASE2", "TAKE_GOOD_SWORD")),
                    new EventOption(
                        this,
                        ApproachCursedSword,
                        ModOptionKey("PHASE2", "APPROACH_CURSED_SWORD"))
                ]
            );
        }

        /// <summary>
        /// This ends the deeper route with the Mlxtd relic and adds no curse, so the mana spent in
        /// GoDeep is the only cost.
        /// </summary>
        private async Task TakeGoodSword()
        {
            if (Owner == null) return;

            // 直接拿Mlxtd遗物
            await RelicCmd.Obtain<Mlxtd>(Owner);
            SetEventFinished(L10NLookup(Id.Entry + ".pages.GOOD_SWORD_GOT.description"));
        }

        /// <summary>
        /// This costs nothing by itself and only swaps in the phase 3 page.
        /// </summary>
        private async Task ApproachCursedSword()
        {
            if (Owner == null) return;

            // 进3阶段：逃跑还是靠近靠近
            SetEventState(
                L10NLookup(Id.Entry + ".pages.PHASE3.description"),
                [
                    new EventOption(
                        this,
                        FleePhase3,
                        ModOptionKey("PHASE3", "FLEE")),
                    new EventOption(
                        this,
                        PersistPull,
                        ModOptionKey("PHASE3", "PERSIST_PULL"))
                ]
            );
        }

        /// <summary>
        /// Stopping here leaves the deck with exactly one new Mlcsyq2.
        /// </summary>
        private async Task FleePhase3()
        {
            if (Owner == null) return;

            // 逃跑：获得1张Mlcsyq2，事件结束
            await CardPileCmd.AddCurseToDeck<Mlcsyq2>(Owner);
            SetEventFinished(L10NLookup(Id.Entry + ".pages.FLEE_PHASE3.description"));
        }

        /// <summary>
        /// The curse is added before the page changes, so it is kept whichever phase 4 option
        /// follows. Fleeing next brings the total to two Mlcsyq2.
        /// </summary>
        private async Task PersistPull()
        {
            if (Owner == null) return;

            // 靠近靠近：获得1张Mlcsyq2
            await CardPileCmd.AddCurseToDeck<Mlcsyq2>(Owner);

            // 进4阶段：逃跑还是靠近靠近2
            SetEventState(
                L10NLookup(Id.Entry + ".pages.PHASE4.description"),
                [
                    new EventOption(
                        this,
                        FleePhase4,
                        ModOptionKey("PHASE4", "FLEE")),
                    new EventOption(
                        this,
                        PersistPullPhase4,
                        ModOptionKey("PHASE4", "PERSIST_PULL"))
                ]
            );
        }

        private async Task FleePhase4()
        {
            if (Owner == null) return;

            // 逃跑：1张Mlcsyq2和1张Mldjlx，事件结束
            await CardPileCmd.AddCurseToDeck<Mlcsyq2>(Owner);

            // The card is created through the run state for this owner and enters the deck only
            // through the CardPileCmd.Add call that follows, placed on top.
            var skillCard = Owner.RunState.CreateCard<Mldjlx>(Owner);

            await CardPileCmd.Add(skillCard,
                PileType.Deck,
                CardPilePosition.Top);

            SetEventFinished(L10NLookup(Id.Entry + ".pages.FLEE_PHASE4.description"));
        }

        private async Task PersistPullPhase4()
        {
            if (Owner == null) return;

            // 靠近靠近2：2张Mlcsyq2，1张升级的Mldjlx
            for (int i = 0; i < 2; i++)
            {
                // Together with the one from PersistPull, these two awaited additions bring this
                // route to three Mlcsyq2.
                await CardPileCmd.AddCurseToDeck<Mlcsyq2>(Owner);
            }

            var upgradedCard = Owner.RunState.CreateCard<Mldjlx>(Owner);
            // The upgrade is applied before the card is added, so the deck gets the upgraded copy.
            CardCmd.Upgrade(upgradedCard, CardPreviewStyle.MessyLayout);

            await CardPileCmd.Add(upgradedCard,
                PileType.Deck,
                CardPilePosition.Top);

            // The PHASE5 page offers a single option, so reaching it always ends in
            // GetCursedSword.
            SetEventState(
                L10NLookup(Id.Entry + ".pages.PHASE5.description"),
                [
                    new EventOption(
                        this,
                        GetCursedSword,
                        ModOptionKey("PHASE5", "GET_CURSED_SWORD"))
                ]
            );
        }

        private async Task GetCursedSword()
        {
            if (Owner == null) return;

            // 获得诅咒之剑遗物和Mlcsyq1
            await RelicCmd.Obtain<Mlzzyd>(Owner);
            // The curse is added after the relic is obtained, and both steps finish before the
            // closing page is shown.
            await CardPileCmd.AddCurseToDeck<Mlcsyq1>(Owner);

            SetEventFinished(L10NLookup(Id.Entry + ".pages.CURSED_SWORD_GOT.description"));
        }
    }
}
