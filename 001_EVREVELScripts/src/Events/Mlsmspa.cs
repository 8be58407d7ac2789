/*
 * Runs a multi-page spa event that is offered while an Evrevel character is in the run and the act
 * index is below 3. Its one dynamic variable is a 200 gold cost. The free option heals, and the
 * advanced option leads an Evrevel owner to a paid massage or to a cultist page. Two fallbacks
 * move the player forward instead of blocking: too little gold leads to the cultist page, and
 * fewer than 15 stored mana on Mlyw turns fighting into joining. Fighting with enough mana spends
 * 15 and lets the player take Mlrhj, Mlcqmy or both. Joining gives Mlcqmy plus three cards added
 * through AddCurseToDeck.
 */
using System.Linq;
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Gold;
using MegaCrit.Sts2.Core.Events;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.Nodes.CommonUi;
using MegaCrit.Sts2.Core.Rooms;
using MegaCrit.Sts2.Core.Runs;
using MegaCrit.Sts2.Core.Entities.Creatures;
using EVREVEL.Scripts.Cards;
using EVREVEL.Scripts.Relics;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Events
{
    [RegisterSharedEvent]
    public class Mlsmspa : ModEventTemplate
    {
        public override EventAssetProfile AssetProfile => new(
            BackgroundScenePath: null,
            Layout: "res://EVREVEL/ui/events/mlsmspa.png");

        /// <summary>
        /// FlowerMassage reads this value back as its price through DynamicVars.Gold.BaseValue, so
        /// changing it changes the amount checked and deducted.
        /// </summary>
        protected override IEnumerable<DynamicVar> CanonicalVars =>
        [
            new GoldVar(200)
        ];

        public override bool IsAllowed(IRunState runState)
        {
            if (runState == null) return false;
            return runState.Players.Any(p => p.Character is EvrevelCharacter)
                   && runState.CurrentActIndex < 3;
        }

        /// <summary>
        /// Only an owner holding Mlyw is affected; with no owner or no relic, both calls are
        /// skipped.
        /// </summary>
        public override async Task AfterEventStarted()
        {
            var relic = Owner?.GetRelic<Mlyw>();
            relic?.UnlockCg(35);
            await Task.CompletedTask;
        }

        protected override IReadOnlyList<EventOption> GenerateInitialOptions() =>
        [
            new EventOption(
                this,
                FreeSpa,
                InitialOptionKey("FREE_SPA")),
            new EventOption(
                this,
                AdvancedSpa,
                InitialOptionKey("ADVANCED_SPA"))
        ];

        #region 初始选项处理

        private async Task FreeSpa()
        {
            if (Owner == null) return;

            // The owner's full MaxHp is passed as the heal amount, so any missing HP is covered in
            // one call.
            await CreatureCmd.Heal(Owner.Creature, Owner.Creature.MaxHp, silent: true);

            SetEventFinished(L10NLookup(Id.Entry + ".pages.FREE_SPA_FINISH.description"));
        }

        private async Task AdvancedSpa()
        {
            if (Owner == null) return;

            // 检查是否是MFM角色
            bool isEvrevelCharacter = Owner.Character is EvrevelCharacter;
            // This check is needed because IsAllowed accepts the event when any player, not only
            // the owner, is an Evrevel character.
            if (!isEvrevelCharacter)
            {
                SetEventFinished(L10NLookup(Id.Entry + ".pages.NOT_EVREVEL.description"));
                return;
            }

            // 进2阶段：我要流花按摩还是靠近点吧
            SetEventState(
                L10NLookup(Id.Entry + ".pages.PHASE2.description"),
                [
                    new EventOption(
                        this,
                        FlowerMassage,
                        ModOptionKey("PHASE2", "FLOWER_MASSAGE")),
                    new EventOption(
                        this,
                        EvilSpa,
                        ModOptionKey("PHASE2", "EVIL_SPA"))
                ]
            );
        }

        /// <summary>
        /// Two paths share this handler: EvilSpa, and the continue option on the NOT_ENOUGH_GOLD
        /// page. It only replaces the page and gives nothing.
        /// </summary>
        private async Task GoToPhase3()
        {
            if (Owner == null) return;

            // 进3阶段：打倒占据弥漫死亡之花的邪教徒还是加入邪教徒
            SetEventState(
                L10NLookup(Id.Entry + ".pages.PHASE3.description"),
                [
                    new EventOption(
                        this,
                        FightCultists,
                        ModOptionKey("PHASE3", "FIGHT")),
                    new EventOption(
                        this,
                        JoinCultists,
                        ModOptionKey("PHASE3", "JOIN"))
                ]
            );
        }

        #endregion

        #region 阶段2处理

        private async Task FlowerMassage()
        {
            if (Owner == null) return;

            // 检查金币是否足够
            int cost = (int)DynamicVars.Gold.BaseValue;
            // The comparison is strict. Exactly 200 gold passes and drops to 0, while 199 shows a
            // page whose only option continues to phase 3, with no gold taken.
            if (Owner.Gold < cost)
            {
                SetEventState(
                    L10NLookup(Id.Entry + ".pages.NOT_ENOUGH_GOLD.description"),
                    [
                        new EventOption(
                            this,
                            GoToPhase3,
                            ModOptionKey("NOT_ENOUGH_GOLD", "CONTINUE"))
                    ]
                );
                return;
            }

            // 失去200金币
            await PlayerCmd.LoseGold(cost, Owner, GoldLossType.Spent);

            // 获得迷惘花瓣
            await RelicCmd.Obtain<Mlrhj>(Owner);

            SetEventFinished(L10NLookup(Id.Entry + ".pages.FLOWER_MASSAGE_FINISH.description"));
        }

        /// <summary>
        /// The owner is checked here and again inside GoToPhase3; all the page-building work
        /// happens there.
        /// </summary>
        private async Task EvilSpa()
        {
            if (Owner == null) return;

            await GoToPhase3();
        }

        #endregion

        #region 阶段3处理

        private async Task FightCultists()
        {
            if (Owner == null) return;

            // 检查储存蓝量是否足够
            var storageRelic = Owner.GetRelic<Mlyw>();
            // A missing relic counts as not enough. For example, 14 mana goes straight to
            // JoinCultists with nothing deducted, while 15 passes and is reduced to 0 before the
            // PHASE4A page.
            if (storageRelic == null || storageRelic.StoredCurrentMana < 15)
            {
                // 蓝量不足，直接加入邪教徒并拿失落之花
                await JoinCultists();
                return;
            }

            // 扣除15x蓝量
            storageRelic.StoredCurrentMana -= 15;

            // 进4A阶段：拿迷惘花瓣还是失落之花还是都要
            SetEventState(
                L10NLookup(Id.Entry + ".pages.PHASE4A.description"),
                [
                    new EventOption(
                        this,
                        TakeMlrhj,
                        ModOptionKey("PHASE4A", "TAKE_MLRHJ")),
                    new EventOption(
                        this,
                        TakeMlcqmy,
                        ModOptionKey("PHASE4A", "TAKE_MLCQMY")),
                    new EventOption(
                        this,
                        TakeBoth,
                        ModOptionKey("PHASE4A", "TAKE_BOTH"))
                ]
            );
        }

        /// <summary>
        /// This runs either from the phase 3 option or as the low-mana fallback in FightCultists,
        /// and the rewards are the same either way.
        /// </summary>
        private async Task JoinCultists()
        {
            if (Owner == null) return;

            // 获得失落之花，Mlcsyq1*2，Mlsqsj02*1
            await RelicCmd.Obtain<Mlcqmy>(Owner);

            // Each Mlcsyq1 is a separate awaited addition, so two copies enter the deck one after
            // another.
            for (int i = 0; i < 2; i++)
            {
                await CardPileCmd.AddCurseToDeck<Mlcsyq1>(Owner);
            }

            await CardPileCmd.AddCurseToDeck<Mlsqsj02>(Owner);

            SetEventFinished(L10NLookup(Id.Entry + ".pages.JOIN_CULTISTS.description"));
        }

        #endregion

        #region 阶段4A处理

        /// <summary>
        /// This grants the same relic as the paid massage, but without any gold cost because the
        /// mana was already spent.
        /// </summary>
        private async Task TakeMlrhj()
        {
            if (Owner == null) return;

            await RelicCmd.Obtain<Mlrhj>(Owner);

            SetEventFinished(L10NLookup(Id.Entry + ".pages.TAKE_MLRHJ.description"));
        }

        private async Task TakeMlcqmy()
        {
            if (Owner == null) return;

            await RelicCmd.Obtain<Mlcqmy>(Owner);

            SetEventFinished(L10NLookup(Id.Entry + ".pages.TAKE_MLCQMY.description"));
        }

        /// <summary>
        /// Both relics are obtained in sequence, Mlrhj first, before the closing page is shown.
        /// </summary>
        private async Task TakeBoth()
        {
            if (Owner == null) return;

            await RelicCmd.Obtain<Mlrhj>(Owner);
            await RelicCmd.Obtain<Mlcqmy>(Owner);

            SetEventFinished(L10NLookup(Id.Entry + ".pages.TAKE_BOTH.description"));
        }

        #endregion
    }
}
