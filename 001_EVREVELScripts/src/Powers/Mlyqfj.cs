/*
 * Gives its owner a buff that, at the start of each enemy turn, puts up to five random clones of
 * Yqtx cards from the draw and discard piles into hand, each marked with the Counter keyword.
 * During an enemy turn, unblocked damage to the owner lets the player pick at most one Yqtx card
 * in hand and auto-play it. At the end of the enemy turn, Counter cards left in hand are exhausted
 * unless the owner is dead or has no player. The _hasCopiedThisTurn flag links the two turn hooks:
 * the start hook sets it and the end hook clears it.
 */
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Commands.Builders;
using MegaCrit.Sts2.Core.CardSelection;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Cards;
using MegaCrit.Sts2.Core.Random;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.Keywords;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using System.Linq;
using System;

namespace EVREVEL.Scripts.Powers
{
    [RegisterPower]
    public class Mlyqfj : ModPowerTemplate
    {
        // 固定复制 5 张
        private const int FixedCopyCount = 5;
        
        // 追踪本回合是否已经抄过券
        private bool _hasCopiedThisTurn = false;
        
        public override PowerType Type => PowerType.Buff;

        public override PowerStackType StackType => PowerStackType.Single;
        
        public override PowerAssetProfile AssetProfile => new(
            IconPath: "res://EVREVEL/ui/powers/mlyqfj.png",
            BigIconPath: "res://EVREVEL/ui/powers/mlyqfj.png"
        );

        // 敌方回合开始随机抄5张券 + 记录本回合已抄牌
        public override async Task AfterSideTurnStart(CombatSide side, System.Collections.Generic.IReadOnlyList<Creature> participants, ICombatState combatState)
        {
            // 只在敌方回合开始时触发
            if (side != CombatSide.Enemy || _hasCopiedThisTurn)
                return;
            
            // The flag is set before the player check. If Owner.Player is null, copying is still
            // not retried until AfterSideTurnEnd clears the flag at the end of the enemy turn.
            _hasCopiedThisTurn = true;

            var player = Owner.Player;
            if (player == null)
                return;

            // 收集牌组中所有带Yqtx词缀的卡牌
            var drawPile = player.GetPile(PileType.Draw);
            // Only the draw and discard piles are sources, so Yqtx cards already in hand or
            // exhausted are not copied by this step.
            var discardPile = player.GetPile(PileType.Discard);
            
            // Matches on CanonicalKeywords. The null-conditional treats a card with no canonical
            // keyword set as not matching.
            var allYqtxCards = drawPile.Cards
                .Where(c => c.CanonicalKeywords?.Contains(MyKeywords.Yqtx) == true)
                .Concat(discardPile.Cards.Where(c => c.CanonicalKeywords?.Contains(MyKeywords.Yqtx) == true))
                .ToList();

            // With no candidates nothing is copied, but the flag stays set until the enemy turn
            // ends.
            if (allYqtxCards.Count == 0)
                return;

            // 随机抽取 5 张
            var rng = player.RunState.Rng.Shuffle;
            // Shuffles by giving each card a random sort key from the run's Shuffle stream.
            // OrderBy is stable, so tied keys keep draw-then-discard order.
            var shuffled = allYqtxCards.OrderBy(_ => rng.NextInt(int.MaxValue)).ToList();
            // The take is capped at the pool size: 8 candidates give 5 copies, and 3 candidates
            // give all 3.
            var cardsToCopy = shuffled.Take(Math.Min(FixedCopyCount, allYqtxCards.Count)).ToList();

            // 复制并加入手牌
            foreach (var originalCard in cardsToCopy)
            {
                // The card sent to hand is the clone, so this loop does not move the original out
                // of its pile.
                var clonedCard = originalCard.CreateClone();
                
                // 给复制卡加上计数词缀
                if (!clonedCard.Keywords.Contains(MyKeywords.Counter))
                {
                    // Counter is the marker that AfterSideTurnEnd uses to exhaust leftover copies,
                    // and that AfterDamageReceived uses to exhaust a copy once it is played.
                    CardCmd.ApplyKeyword(clonedCard, MyKeywords.Counter);
                }
                
                // Each add is awaited before the next clone is made, so the cards arrive in hand
                // in shuffled order.
                await CardPileCmd.Add(clonedCard, PileType.Hand);
            }
        }
        
        // 敌方回合结束时，销毁所有带计数词缀的手牌
        public override async Task AfterSideTurnEnd(PlayerChoiceContext choiceContext, CombatSide side, System.Collections.Generic.IEnumerable<Creature> participants)
        {
            // 只在敌方（CombatSide.Enemy）回合结束时处理
            if (side != CombatSide.Enemy)
                return;
            
            // 死亡自动清理
            if (!Owner.IsAlive)
            {
                // The flag is reset even when cleanup is skipped, so the next enemy turn start can
                // copy again.
                _hasCopiedThisTurn = false;
                return;
            }

            var player = Owner.Player;
            if (player == null) {
                _hasCopiedThisTurn = false;
                return;
            }

            var handPile = player.GetPile(PileType.Hand);
            // Selects any hand card whose Keywords include Counter, not only clones from this
            // power. The list is built first because exhausting takes cards out of the hand being
            // scanned.
            var counterCards = handPile.Cards
                .Where(c => c.Keywords.Contains(MyKeywords.Counter))
                .ToList();
            
            foreach (var card in counterCards)
            {
                await CardCmd.Exhaust(choiceContext, card);
            }
            
            // 重置本回合抄牌标志
            _hasCopiedThisTurn = false;
        }

        // 受到未被格挡的伤害时触发
        public override async Task AfterDamageReceived(
            PlayerChoiceContext choiceContext,
            Creature target,
            DamageResult result,
            ValueProp props,
            Creature? dealer,
            CardModel? cardSource)
        {
            // ★ 条件1: 必须是敌方回合
            if (Owner.CombatState?.CurrentSide != CombatSide.Enemy)
                return;
            
            // ★ 条件2: 目标必须是玩家
            if (target != Owner)
                return;

            // ★ 触发条件: 必须有未被格挡的伤害
            if (result.UnblockedDamage <= 0)
                return;

            // ★ 条件3: 战场上必须有存活的敌人（用于验证目标）
            var combatState = Owner.CombatState;
            if (combatState == null)
                return;

            // Pets are not counted. If only pets remain on the enemy side, the reaction is
            // skipped.
            var hasAliveEnemy = combatState.Creatures.Any(c => 
                c.Side == CombatSide.Enemy && 
                c.IsAlive && 
                !c.IsPet);
                
            if (!hasAliveEnemy)
                return;

            // target equals Owner at this point, so this is the owner's player.
            var player = target.Player;
            if (player == null)
                return;

            // ★ 从手牌中收集所有Yqtx牌（包含抄来的）
            var handPile = player.GetPile(PileType.Hand);
            var yqtxCardsInHand = handPile.Cards
                .Where(c => c.CanonicalKeywords?.Contains(MyKeywords.Yqtx) == true)
                .ToList();

            if (yqtxCardsInHand.Count == 0)
                return;

            // 玩家从手牌中选择至多1张Yqtx卡牌使用
            var prefs = new CardSelectorPrefs(
                new LocString("epochs", "EVREVEL_COUNTER_PLAY_TITLE"), 
                0, 
                1
            );
            
            // The minimum is 0 and the maximum is 1, so the player may confirm with nothing
            // chosen. An empty choice then ends the reaction below.
            var selectedCards = await CardSelectCmd.FromSimpleGrid(
                choiceContext,
                yqtxCardsInHand,
                player,
                prefs
            );

            if (selectedCards == null || !selectedCards.Any())
                return;

            // 再次检查激活条件
            hasAliveEnemy = combatState.Creatures.Any(c => 
                c.Side == CombatSide.Enemy && 
                c.IsAlive && 
                !c.IsPet);
                
            // The choice is awaited, so the enemy check is repeated. If no non-pet enemy is alive
            // by then, nothing is played.
            if (!hasAliveEnemy)
                return;

            foreach (var card in selectedCards)
            {
                // Played with a null target.
                await CardCmd.AutoPlay(choiceContext, card, null);
                
                // ★ 如果使用的牌带有Counter词缀，使用后销毁
                if (card.Keywords.Contains(MyKeywords.Counter))
                {
                    // Only Counter-marked cards are exhausted here. A plain Yqtx card is left to
                    // the normal play flow.
                    await CardCmd.Exhaust(choiceContext, card);
                }
            }

            // Reached only when at least one card was chosen and a non-pet enemy was still alive.
            Flash();
        }
    }
}
