/*
 * Runs the "rupture" effect: it exhausts up to a given number of cards from the player's draw,
 * discard and hand piles, then cuts the maximum HP of every hittable enemy. With the Csbhkz relic,
 * or when forced, the player picks a pile and then picks cards from it, round after round.
 * Otherwise cards are chosen at random with the Shuffle Rng; if the player has Csjyzgpower, they
 * first choose a card type, and cards of that type are exhausted only after every other candidate
 * is gone. Candidate lists always leave out the excluded card and repeated references. Pile and
 * type choices are shown as freshly created mutable cards used only as grid options.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EVREVEL.Scripts.Cards;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Relics;
using Godot;
using MegaCrit.Sts2.Core.CardSelection;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Random;

namespace EVREVEL.Scripts
{
    internal static class RuptureHelper
    {
        public static async Task TriggerRupture(PlayerChoiceContext choiceContext, MegaCrit.Sts2.Core.Entities.Players.Player player, int totalCount, CardModel excludedCard = null, bool forceDirected = false)
        {
            // A missing player or run state, or a count of zero or less, skips everything,
            // including the max-HP loss.
            if (player?.RunState == null || totalCount <= 0) return;

            Csbhkz relic = player.GetRelic<Csbhkz>();
            // forceDirected without the relic still takes the directed path, just without a relic
            // flash.
            if (forceDirected || relic != null)
            {
                relic?.Flash();
                await ExhaustChosenCardsFromPiles(choiceContext, player, totalCount, excludedCard);
            }
            else
            {
                // The type preference is asked only on the random path.
                CardType? preservedType = await ChoosePreservedCardType(choiceContext, player, excludedCard);
                await ExhaustRandomCardsFromPiles(choiceContext, player, totalCount, excludedCard, preservedType);
            }

            // Runs after exhausting no matter how many cards were actually removed, even none.
            await ReduceAllEnemiesMaxHp(choiceContext, player);
        }

        // ─────────────────────────────────────────────────────────────
        // 全场所有敌人：最大生命-5~-10；若降到 0 或以下直接死亡
        // ─────────────────────────────────────────────────────────────
        private static async Task ReduceAllEnemiesMaxHp(PlayerChoiceContext choiceContext, MegaCrit.Sts2.Core.Entities.Players.Player player)
        {
            var combatState = player.Creature.CombatState;
            // Outside a live combat there is nothing to do.
            if (combatState == null || !combatState.IsLiveCombat()) return;

            // The list is a snapshot, so enemies killed during the loop do not change what is
            // being iterated.
            var enemies = combatState.HittableEnemies.ToList();
            if (enemies.Count == 0) return;

            var rng       = player.RunState.Rng.CombatTargets;
            var vfxContainer = NCombatRoom.Instance?.CombatVfxContainer;

            foreach (var target in enemies)
            {
                // Rolls once per enemy from the CombatTargets stream, which is separate from the
                // Shuffle stream used for picking cards.
                int maxHpLoss = rng.NextInt(5, 11);

                // Example: MaxHp 8 with a roll of 9 gives -1, and MaxHp 7 with a roll of 7 gives
                // 0, so both enemies are killed. MaxHp 20 with a roll of 7 loses 7 and drops to
                // 13.
                if (target.MaxHp - maxHpLoss <= 0)
                {
                    // 降幅足以致死：直接击杀，不播放减少上限的视觉
                    await CreatureCmd.Kill(target);
                    continue;
                }

                await CreatureCmd.LoseMaxHp(choiceContext, target, maxHpLoss);

                // The effect is skipped when there is no combat room instance or no node for this
                // creature.
                var creatureNode = NCombatRoom.Instance?.GetCreatureNode(target);
                if (creatureNode != null)
                    VfxCmd.PlayVfx(creatureNode!.GlobalPosition, "vfx/vfx_starry_impact", vfxContainer);
            }
        }

        // ─────────────────────────────────────────────────────────────
        // 直接消耗（无偏向）
        // ─────────────────────────────────────────────────────────────
        private static async Task ExhaustRandomCardsFromPiles(PlayerChoiceContext choiceContext, MegaCrit.Sts2.Core.Entities.Players.Player player, int totalCount, CardModel excludedCard, CardType? preservedType)
        {
            // Each list is a fresh copy, so the helper below can remove entries from it without
            // touching the real piles.
            var rng = player.RunState.Rng.Shuffle;
            var drawCards = GetCandidateCards(player, PileType.Draw, excludedCard);
            var discardCards = GetCandidateCards(player, PileType.Discard, excludedCard);
            var handCards    = GetCandidateCards(player, PileType.Hand, excludedCard);

            // Without a preference, piles are drained in the order draw, discard, hand, and the
            // remaining count carries from one pile to the next.
            int remain = totalCount;
            if (preservedType == null)
            {
                remain = await ExhaustRandomFromCandidates(choiceContext, drawCards, rng, remain);
                remain = await ExhaustRandomFromCandidates(choiceContext, discardCards, rng, remain);
                await ExhaustRandomFromCandidates(choiceContext, handCards, rng, remain);
                return;
            }

            // 第一轮：先选所有非保留类型（与具体抽到牌的牌堆无关）
            remain = await ExhaustRandomFromCandidates(
                choiceContext,
                drawCards.Where(card => card.Type != preservedType).ToList(),
                rng,
                remain);
            // Example: count 3, preserved type Attack, draw holds one Skill, discard one Power,
            // hand two Attacks. The first pass exhausts the Skill and the Power, and the second
            // pass exhausts one random hand Attack.
            remain = await ExhaustRandomFromCandidates(
                choiceContext,
                discardCards.Where(card => card.Type != preservedType).ToList(),
                rng,
                remain);
            remain = await ExhaustRandomFromCandidates(
                choiceContext,
                handCards.Where(card => card.Type != preservedType).ToList(),
                rng,
                remain);

            // 第二轮：再按牌堆顺序补齐保留类型
            remain = await ExhaustRandomFromCandidates(
                choiceContext,
                drawCards.Where(card => card.Type == preservedType).ToList(),
                rng,
                remain);
            remain = await ExhaustRandomFromCandidates(
                choiceContext,
                discardCards.Where(card => card.Type == preservedType).ToList(),
                rng,
                remain);
            // Any count still left once every list is empty is simply dropped.
            await ExhaustRandomFromCandidates(
                choiceContext,
                handCards.Where(card => card.Type == preservedType).ToList(),
                rng,
                remain);
        }

        private static async Task<CardType?> ChoosePreservedCardType(PlayerChoiceContext choiceContext, MegaCrit.Sts2.Core.Entities.Players.Player player, CardModel excludedCard)
        {
            // 这个选择仅影响随机破裂路径；若玩家拥有【导向】遗物，则进入导向消耗逻辑，不影响其效果。
            var power = player.Creature.GetPower<Csjyzgpower>();
            // No power means no preference, and the random path treats every card type alike.
            if (power == null) return null;

            var hasCandidate = HasCandidateCards(player, excludedCard);
            // Skips the prompt entirely when there would be nothing to exhaust.
            if (!hasCandidate) return null;

            power.FlashForRupture();

            // These three cards stand in for Attack, Skill and Power; the switch below maps the
            // picked card back to its type.
            var typeCards = new List<CardModel>
            {
                CreateFolderCard<Mlgjp>(player),
                CreateFolderCard<Mljnp>(player),
                CreateFolderCard<Mlnlp>(player)
            };

            // Minimum and maximum are both 1, so exactly one type is requested. An empty result or
            // an unmapped card still falls through to null, meaning no preference.
            var prefs = new CardSelectorPrefs(new LocString("cards", "EVREVEL_RUPTURE_TYPE_SELECT_TITLE"), 1, 1);
            var selectedType = (await CardSelectCmd.FromSimpleGrid(choiceContext, typeCards, player, prefs)).FirstOrDefault();

            return selectedType switch
            {
                Mlgjp => CardType.Attack,
                Mljnp => CardType.Skill,
                Mlnlp => CardType.Power,
                _ => null
            };
        }

        /// <summary>
        /// Short-circuits on the first pile that has a candidate.
        /// </summary>
        private static bool HasCandidateCards(MegaCrit.Sts2.Core.Entities.Players.Player player, CardModel excludedCard)
        {
            return GetCandidateCards(player, PileType.Draw, excludedCard).Count > 0
                || GetCandidateCards(player, PileType.Discard, excludedCard).Count > 0
                || GetCandidateCards(player, PileType.Hand, excludedCard).Count > 0;
        }

        /// <summary>
        /// Removes picked cards from the list it receives and returns how many were still owed, so
        /// calls can be chained. It stops when the count reaches zero or the list runs out.
        /// </summary>
        private static async Task<int> ExhaustRandomFromCandidates(
            PlayerChoiceContext choiceContext,
            List<CardModel> candidates,
            Rng rng,
            int remain)
        {
            while (remain > 0 && candidates.Any())
            {
                var selected = rng.NextItem(candidates);
                if (selected == null)
                    continue;

                // The card is removed before it is exhausted, so it can never be picked twice.
                candidates.Remove(selected);
                await CardCmd.Exhaust(choiceContext, selected);
                remain--;
            }

            return remain;
        }

        // ─────────────────────────────────────────────────────────────
        // 导向消耗 —— 玩家先选牌堆，再从中选牌
        // ─────────────────────────────────────────────────────────────
        private static async Task ExhaustChosenCardsFromPiles(PlayerChoiceContext choiceContext, MegaCrit.Sts2.Core.Entities.Players.Player player, int totalCount, CardModel excludedCard)
        {
            int remain = totalCount;

            while (remain > 0)
            {
                // Piles are re-read each round, so cards exhausted in earlier rounds are no longer
                // offered.
                var drawCards = GetCandidateCards(player, PileType.Draw, excludedCard);
                var handCards = GetCandidateCards(player, PileType.Hand, excludedCard);
                var discardCards = GetCandidateCards(player, PileType.Discard, excludedCard);

                var folderCards = new List<CardModel>();
                // A pile option appears only when that pile has candidates, and options are listed
                // in the order draw, hand, discard.
                if (drawCards.Count > 0)
                    folderCards.Add(CreateFolderCard<Mlcpd>(player));
                if (handCards.Count > 0)
                    folderCards.Add(CreateFolderCard<Mlspd>(player));
                if (discardCards.Count > 0)
                    folderCards.Add(CreateFolderCard<Mlqpd>(player));

                if (folderCards.Count == 0)
                    break;

                // A minimum of 0 lets the player pick no pile, which ends the loop and leaves the
                // rest of the count unspent.
                var folderPrefs = new CardSelectorPrefs(
                    new LocString("cards", "EVREVEL_RUPTURE_SELECT_TITLE"),
                    0,
                    1);
                var selectedFolders = (await CardSelectCmd.FromSimpleGrid(choiceContext, folderCards, player, folderPrefs)).ToList();
                var chosenFolder = selectedFolders.FirstOrDefault();
                if (chosenFolder == null)
                    break;

                var cardsToChoose = chosenFolder switch
                {
                    Mlcpd => drawCards,
                    Mlspd => handCards,
                    Mlqpd => discardCards,
                    _ => new List<CardModel>()
                };
                if (cardsToChoose.Count == 0)
                    continue;

                // Example: 3 still owed and a hand of 2 lets the player pick 1 or 2 cards. If 2
                // are taken, the loop asks for a pile again for the last one.
                int selectCount = Math.Min(remain, cardsToChoose.Count);
                var cardPrefs = new CardSelectorPrefs(
                    new LocString("cards", "EVREVEL_RUPTURE_CARD_SELECT_TITLE"),
                    1,
                    selectCount);
                var selectedCards = (await CardSelectCmd.FromSimpleGrid(choiceContext, cardsToChoose, player, cardPrefs)).ToList();
                // An empty pick ends the whole directed rupture.
                if (!selectedCards.Any())
                    break;

                foreach (var selected in selectedCards)
                {
                    await CardCmd.Exhaust(choiceContext, selected);
                    remain--;
                    // Stops as soon as the count reaches zero, even if more cards were selected.
                    if (remain <= 0) break;
                }
            }
        }

        // ─────────────────────────────────────────────────────────────
        // 工具方法
        // ─────────────────────────────────────────────────────────────
        private static List<CardModel> GetCandidateCards(MegaCrit.Sts2.Core.Entities.Players.Player player, PileType pileType, CardModel excludedCard)
        {
            // Leaves out the given excluded card; a null excludedCard leaves out nothing except
            // null entries. Distinct drops repeated references, and ToList returns a new list that
            // callers may change.
            return pileType.GetPile(player).Cards
                .Where(card => card != excludedCard)
                .Distinct()
                .ToList();
        }

        /// <summary>
        /// Makes a mutable copy of the canonical model from ModelDb and sets its owner. The copy is
        /// only shown as a choice and is never added to a pile here.
        /// </summary>
        private static CardModel CreateFolderCard<T>(MegaCrit.Sts2.Core.Entities.Players.Player player) where T : CardModel
        {
            var card = ModelDb.Card<T>().ToMutable();
            card.Owner = player;
            return card;
        }

    }
}
