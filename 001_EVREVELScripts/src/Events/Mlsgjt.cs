/*
 * Runs an event that is offered while an Evrevel character is in the run and the act index is
 * below 3. It has two opening choices: eating the offering grants the Mlhtdg relic plus 5 max HP,
 * while examining opens a second page for an Evrevel owner. Each second-page option grants a relic
 * and then strips the deck of every card whose canonical keywords include one keyword: Yqtx for
 * Mlccss, and Mltx for Mlxxhy. All handlers return without changing the page when Owner is null.
 */
using System.Linq;
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Events;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.CommonUi;
using MegaCrit.Sts2.Core.Rooms;
using MegaCrit.Sts2.Core.Runs;
using MegaCrit.Sts2.Core.Entities.Creatures;
using EVREVEL.Scripts.Cards;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Relics;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Events
{
    [RegisterSharedEvent]
    public class Mlsgjt : ModEventTemplate
    {
        public override EventAssetProfile AssetProfile => new(
            BackgroundScenePath: null,
            Layout: "res://EVREVEL/ui/events/mlsgjt.png");

        protected override IEnumerable<DynamicVar> CanonicalVars => [];

        /// <summary>
        /// Any one Evrevel player satisfies the first condition, and an act index of 3 or more
        /// rejects the event.
        /// </summary>
        public override bool IsAllowed(IRunState runState)
        {
            if (runState == null) return false;
            return runState.Players.Any(p => p.Character is EvrevelCharacter)
                   && runState.CurrentActIndex < 3;
        }

        /// <summary>
        /// This has an effect only when the owner holds Mlyw; otherwise both calls are skipped
        /// through the null-conditional operators.
        /// </summary>
        public override async Task AfterEventStarted()
        {
            var relic = Owner?.GetRelic<Mlyw>();
            relic?.UnlockCg(31);
            await Task.CompletedTask;
        }

        protected override IReadOnlyList<EventOption> GenerateInitialOptions() =>
        [
            new EventOption(
                this,
                EatOffering,
                InitialOptionKey("EAT_OFFERING")),
            new EventOption(
                this,
                ExamineDetail,
                InitialOptionKey("EXAMINE_DETAIL"))
        ];

        #region 初始选项处理

        private async Task EatOffering()
        {
            if (Owner == null) return;

            // 拿Mlhtdg遗物并最大生命值+5
            await RelicCmd.Obtain<Mlhtdg>(Owner);
            // The max HP gain goes to the owner's creature and happens after the relic is
            // obtained.
            await CreatureCmd.GainMaxHp(Owner.Creature, 5);

            SetEventFinished(L10NLookup(Id.Entry + ".pages.EAT_OFFERING.description"));
        }

        /// <summary>
        /// The owner is checked again here because IsAllowed only needs some player to be an
        /// Evrevel character.
        /// </summary>
        private async Task ExamineDetail()
        {
            if (Owner == null) return;

            // 检查是否是MFM角色
            bool isEvrevelCharacter = Owner.Character is EvrevelCharacter;
            if (!isEvrevelCharacter)
            {
                SetEventFinished(L10NLookup(Id.Entry + ".pages.NOT_EVREVEL.description"));
                return;
            }

            // 进2阶段：拿银匕首还是靠近火光
            SetEventState(
                L10NLookup(Id.Entry + ".pages.PHASE2.description"),
                [
                    new EventOption(
                        this,
                        TakeSilverDagger,
                        ModOptionKey("PHASE2", "TAKE_SILVER_DAGGER")),
                    new EventOption(
                        this,
                        TouchFlame,
                        ModOptionKey("PHASE2", "TOUCH_FLAME"))
                ]
            );
        }

        #endregion

        #region 阶段2处理

        private async Task TakeSilverDagger()
        {
            if (Owner == null) return;

            // 获得Mlccss遗物
            await RelicCmd.Obtain<Mlccss>(Owner);

            // 获得后，移除当前卡组内所有拥有Yqtx关键词的卡牌
            var deckCards = PileTypeExtensions.GetPile(PileType.Deck, Owner).Cards.ToList();

            // The deck is copied to a list first, so removal does not change the collection being
            // filtered. Cards whose CanonicalKeywords is null are skipped instead of throwing.
            var cardsToRemove = deckCards.Where(c => c.CanonicalKeywords != null && c.CanonicalKeywords.Contains(MyKeywords.Yqtx)).ToList();
            // When nothing matches, the removal call is skipped and the player keeps only the
            // relic.
            if (cardsToRemove.Count > 0)
            {
                // 使用CardPileCmd.RemoveFromDeck移除卡牌
                await CardPileCmd.RemoveFromDeck(cardsToRemove, true);
            }

            SetEventFinished(L10NLookup(Id.Entry + ".pages.PHASE2.TAKE_SILVER_DAGGER.description"));
        }

        private async Task TouchFlame()
        {
            if (Owner == null) return;

            // 获得Mlxxhy遗物
            await RelicCmd.Obtain<Mlxxhy>(Owner);

            // 获得后，移除当前卡组内所有拥有Mltx关键词（剃除）的卡牌
            var deckCards = PileTypeExtensions.GetPile(PileType.Deck, Owner).Cards.ToList();

            // This filters the same way as TakeSilverDagger but on Mltx. A card that carries both
            // keywords is removed by whichever of the two options is picked.
            var cardsToRemove = deckCards.Where(c => c.CanonicalKeywords != null && c.CanonicalKeywords.Contains(MyKeywords.Mltx)).ToList();
            if (cardsToRemove.Count > 0)
            {
                // 使用CardPileCmd.RemoveFromDeck移除卡牌
                await CardPileCmd.RemoveFromDeck(cardsToRemove, true);
            }

            // Both second-page finish texts sit under the PHASE2 key path, unlike the opening
            // finish keys.
            SetEventFinished(L10NLookup(Id.Entry + ".pages.PHASE2.TOUCH_FLAME.description"));
        }

        #endregion
    }
}
