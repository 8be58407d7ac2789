/*
 * Ties the owner's max HP to their card count and turns their HP loss into card loss. Obtaining
 * the relic adds one max HP per deck card, each owned card entering combat or the deck adds one,
 * each card exhausted or removed takes one away (never below 1), and a victory resets max HP to 1
 * plus the deck size. In combat the owner's HP loss is zeroed in ModifyHpLostAfterOsty and stored
 * in _pendingDamage, and AfterDamageReceived then adds it to a counter that exhausts one random
 * card per 10. Outside combat the stored amount goes to BrinovikOutCombatManager instead. Every
 * max-HP change made here raises the shared SuppressHealTracking flag around it.
 */
using BaseLib.Abstracts;
using BaseLib.Utils;
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Monsters;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Entities.Relics;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Map;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.Models.Relics;
using MegaCrit.Sts2.Core.Nodes;
using MegaCrit.Sts2.Core.Nodes.CommonUi;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Nodes.Vfx.Backgrounds;
using MegaCrit.Sts2.Core.Nodes.Vfx.Backgrounds.CeremonialBeast;
using MegaCrit.Sts2.Core.Rewards;
using MegaCrit.Sts2.Core.Rooms;
using MegaCrit.Sts2.Core.ValueProps;
using Brinovik.BrinovikCode.Cards.Token;
using Brinovik.BrinovikCode.Charaters;
using Brinovik.BrinovikCode.Powers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Brinovik.BrinovikCode.Relic
{
    [Pool(typeof(BrinovikRelicPool))]
    public class Lust_God_UP : BrinovikRelics
    {
        /// <summary>
        /// In-combat HP loss not yet turned into exhausted cards, always kept below 10 after each
        /// damage event; shown on the relic and reset on entering a combat room and after a
        /// victory.
        /// </summary>
        private decimal _damageCounter = 0;

        /// <summary>
        /// Hands the intercepted amount from ModifyHpLostAfterOsty to the AfterDamageReceived that
        /// follows; each hit overwrites it rather than adding, and it is cleared once consumed.
        /// </summary>
        private decimal _pendingDamage = 0;

        public override bool ShowCounter => true;

        /// <summary>
        /// The cast truncates, so a counter of 7.5 would show as 7.
        /// </summary>
        public override int DisplayAmount => (int)_damageCounter;

        public override RelicRarity Rarity => RelicRarity.Common;

        public override string PackedIconPath => "res://Brinovik/Images/Relics/lust_god.png";
        protected override string PackedIconOutlinePath => "res://Brinovik/Images/Relics/lust_god.png";
        protected override string BigIconPath => "res://Brinovik/Images/Relics/lust_god.png";
        public override bool HasUponPickupEffect => true;
        public override async Task AfterObtained()
        {
            // 战斗外增加最大生命值
            BrinovikOutCombatManager.CurrentPlayer = Owner;
            // A null owner or deck counts as zero cards, which skips the gain; with 12 deck cards
            // the owner gains 12 max HP.
            int currentCardCount = Owner?.Deck?.Cards.Count ?? 0;
            if (currentCardCount > 0)
            {
                // Goes through GainMaxHpSuppressed so the tracking flag is raised for the whole
                // gain and cleared afterward.
                await GainMaxHpSuppressed(Owner.Creature, currentCardCount);
            }
            await base.AfterObtained();
        }
        // 战斗外休息
        public override bool TryModifyRestSiteHealRewards(
            Player player,
            System.Collections.Generic.List<Reward> rewards,
            bool isMimicked)
        {
            // 只对本角色生效
            if (player != Owner)
                return false;
            // The flag raised here stays up until AfterRestSiteHeal or the next room entry clears
            // it.
            BrinovikOutCombatManager.SuppressHealTracking = true;
            // 提供卡牌奖励
            rewards.Add(new CardReward(
                MegaCrit.Sts2.Core.Runs.CardCreationOptions.ForRoom(player, MegaCrit.Sts2.Core.Rooms.RoomType.Monster),
                3,
                Owner
            ));
            Flash();
            // 枕头
            int regalPillowCount = Owner.Relics.OfType<MegaCrit.Sts2.Core.Models.Relics.RegalPillow>().Count();
            // Any number of RegalPillow relics adds exactly one extra card reward, not one per
            // pillow.
            if (regalPillowCount > 0)
            {
                rewards.Add(new CardReward(
                    MegaCrit.Sts2.Core.Runs.CardCreationOptions.ForRoom(player, MegaCrit.Sts2.Core.Rooms.RoomType.Monster),
                    3,
                    Owner
                ));
            }
            // Returning true reports that the reward list was changed; for any other player the
            // method returns false and leaves the list untouched.
            return true;
        }
        /// <summary>
        /// The heal amount passes through unchanged; this hook only raises the tracking flag when
        /// the owner's creature is the one healed.
        /// </summary>
        public override decimal ModifyRestSiteHealAmount(Creature target, decimal amount)
        {
            if (target == Owner?.Creature)
            {
                BrinovikOutCombatManager.SuppressHealTracking = true;
            }
            return amount;
        }
        public override Task AfterRestSiteHeal(Player player, bool isFullHeal)
        {
            // Clears the flag after every rest-site heal, whichever player healed.
            BrinovikOutCombatManager.SuppressHealTracking = false;
            return Task.CompletedTask;
        }
        // 进入下一房间
        public override Task AfterRoomEntered(MegaCrit.Sts2.Core.Rooms.AbstractRoom room)
        {
            // Refreshed on every room entry so the shared manager acts for this relic's owner.
            BrinovikOutCombatManager.CurrentPlayer = Owner;
            BrinovikOutCombatManager.SuppressHealTracking = false;
            // 离开战斗时结算奖励
            if (room is not MegaCrit.Sts2.Core.Rooms.CombatRoom)
            {
                // Non-combat rooms settle any rewards the manager has queued; combat rooms skip
                // this and reset the counter instead.
                BrinovikOutCombatManager.SettlePendingRewards(Owner);
            }
            // 重置战斗计数器
            if (room is MegaCrit.Sts2.Core.Rooms.CombatRoom)
            {
                // Starts each combat room with an empty counter.
                _damageCounter = 0;
                InvokeDisplayAmountChanged();
            }
            return Task.CompletedTask;
        }
        // 愤怒消耗
        public override async Task AfterCardPlayed(PlayerChoiceContext context, CardPlay cardPlay)
        {
            // 检查是否在战斗中
            if (!MegaCrit.Sts2.Core.Combat.CombatManager.Instance.IsInProgress)
                return;
            // 只处理玩家（你）打出的牌
            if (cardPlay.Card.Owner != Owner)
                return;
            // 能力牌不消耗
            CardModel card = cardPlay.Card;
            // Power cards are left alone; every other card the owner plays in combat is exhausted.
            if (card.Type == MegaCrit.Sts2.Core.Entities.Cards.CardType.Power)
                return;
            // A card already in the exhaust pile or already out of the combat (no pile) is skipped so
            // it is not exhausted twice.
            if (card.Pile is not { Type: not MegaCrit.Sts2.Core.Entities.Cards.PileType.Exhaust })
                return;
            //  消耗这张牌
            await CardCmd.Exhaust(context, card, causedByEthereal: false, false);
        }
        // 欲望嘲讽
        public override decimal ModifyHpLostAfterOsty(Creature target, decimal amount, ValueProp props, Creature? dealer, CardModel? cardSource)
        {
            // 1. 战斗外：保存伤害供后续处理
            if (!MegaCrit.Sts2.Core.Combat.CombatManager.Instance.IsInProgress)
            {
                // Outside combat the owner's loss is zeroed here and stored, and
                // AfterDamageReceived then forwards it to the manager; damage to other creatures
                // passes through unchanged.
                if (target == Owner.Creature)
                {
                    _pendingDamage = amount;
                    return decimal.Zero;          // 战斗外永远不计数
                }
                return amount;
            }
            // 2. 战斗中：正常拦截计数
            if (target != Owner.Creature)
                return amount;
            // The owner takes no HP loss in combat; only the amount counted toward exhausting
            // cards is worked out below.
            decimal amountToCount = amount;
            // 钨棒
            var tungstenRod = Owner.Relics.OfType<TungstenRod>().FirstOrDefault();
            if (tungstenRod != null)
            {
                // Example: with a reduction of 1, a hit of 5 counts as 4 and a hit of 1 counts as
                // 0.
                decimal hpLossReduction = tungstenRod.DynamicVars["HpLossReduction"].BaseValue;
                amountToCount = Math.Max(0, amountToCount - hpLossReduction);
            }
            var beatingRemnant = Owner.Relics.OfType<BeatingRemnant>().FirstOrDefault();
            if (beatingRemnant != null)
            {
                // The per-turn total is read from a private field by reflection; if the field is
                // not found the BeatingRemnant cap is skipped.
                var damageReceivedField = typeof(BeatingRemnant)
                    .GetField("_damageReceivedThisTurn", BindingFlags.NonPublic | BindingFlags.Instance);
                if (damageReceivedField != null)
                {
                    decimal damageReceivedThisTurn = (decimal)damageReceivedField.GetValue(beatingRemnant)!;
                    decimal maxHpLoss = beatingRemnant.DynamicVars["MaxHpLoss"].BaseValue;
                    // Example: MaxHpLoss 20 with 15 already taken this turn leaves 5, so a hit of
                    // 8 counts as 5; with 20 or more already taken the hit counts as 0.
                    decimal remaining = maxHpLoss - damageReceivedThisTurn;
                    if (remaining <= 0)
                    {
                        amountToCount = 0;
                    }
                    else
                    {
                        amountToCount = Math.Min(amountToCount, remaining);
                    }
                }
            }
            // Overwrites any earlier pending value, which AfterDamageReceived reads next.
            _pendingDamage = amountToCount;
            // Zero HP is lost; the damage shows up only as progress toward exhausted cards.
            return decimal.Zero;
        }

        // 欲望伤害计数
        public override async Task AfterDamageReceived(PlayerChoiceContext choiceContext, Creature target, MegaCrit.Sts2.Core.Entities.Creatures.DamageResult result, ValueProp props, Creature? dealer, CardModel? cardSource)
        {
            // 战斗外：计数并奖励
            if (!MegaCrit.Sts2.Core.Combat.CombatManager.Instance.IsInProgress)
            {
                // The pending value is cleared before the await, so a hook firing during tracking
                // cannot forward the same damage twice.
                if (target == Owner.Creature && _pendingDamage > 0)
                {
                    decimal dmg = _pendingDamage;
                    _pendingDamage = 0;
                    await BrinovikOutCombatManager.TrackOutCombatDamage(Owner, dmg);
                }
                return;
            }
            // 战斗中
            if (target != Owner.Creature) return;
            if (_pendingDamage > 0)
            {
                // Example: counter 7 plus pending 15 gives 22, the loop exhausts two cards, and
                // the counter ends at 2.
                _damageCounter += _pendingDamage;
                _pendingDamage = 0;
                // One random card is exhausted for each full 10 counted.
                while (_damageCounter >= 10)
                {
                    _damageCounter -= 10;
                    await ConsumeRandomCard(choiceContext);
                }
                InvokeDisplayAmountChanged();
            }
            // Flashes on every in-combat hit to the owner, even when nothing was pending.
            Flash();
        }
        /// <summary>
        /// Picks one random card with the CombatCardSelection generator, trying the draw pile
        /// first, then discard, then hand; a later pile is only used when every earlier one is
        /// empty, and if all three are empty nothing is exhausted.
        /// </summary>
        private async Task ConsumeRandomCard(PlayerChoiceContext choiceContext)
        {
            //播放特效
            BrinovikAnimHelper.PlayHitOnce();

            var drawPile = PileType.Draw.GetPile(Owner);
            var discardPile = PileType.Discard.GetPile(Owner);
            var handPile = PileType.Hand.GetPile(Owner);

            CardModel? cardToExhaust = null;
            if (drawPile.Cards.Count > 0)
            {
                var rng = Owner.RunState.Rng.CombatCardSelection;
                cardToExhaust = rng.NextItem(drawPile.Cards);
            }
            else if (discardPile.Cards.Count > 0)
            {
                var rng = Owner.RunState.Rng.CombatCardSelection;
                cardToExhaust = rng.NextItem(discardPile.Cards);
            }
            else if (handPile.Cards.Count > 0)
            {
                var rng = Owner.RunState.Rng.CombatCardSelection;
                cardToExhaust = rng.NextItem(handPile.Cards);
            }

            if (cardToExhaust != null)
            {
                await CardCmd.Exhaust(choiceContext, cardToExhaust, causedByEthereal: false, causedByCondition: false);
            }
        }
        public override async Task AfterCardChangedPiles(
            CardModel card,
            PileType oldPileType,
            AbstractModel source)
        {

            // No max-HP changes once the owner is gone or dead.
            if (Owner == null || Owner.Creature.IsDead)
                return;

            // A null card also returns here, since its null owner never matches the owner checked
            // above.
            if (card?.Owner != Owner)
                return;

            // 卡牌被移出牌堆
            if (card.Pile == null)
            {
                // A card leaving play without going through exhaust costs one max HP; one already
                // in the exhaust pile costs nothing, since entering exhaust already took its
                // point.
                if (oldPileType != PileType.Exhaust)
                {
                    var ownerCreature = Owner.Creature;
                    // Max HP never drops below 1: at 1 it stays 1, at 30 it becomes 29.
                    int newMaxHp = Math.Max(1, ownerCreature.MaxHp - 1);
                    await CreatureCmd.SetMaxHp(ownerCreature, newMaxHp);
                    // Current HP is lowered to the new maximum when it would exceed it.
                    if (ownerCreature.CurrentHp > newMaxHp)
                        await CreatureCmd.SetCurrentHp(ownerCreature, newMaxHp);
                }
                // Returns early because the checks below read card.Pile.Type, which has no value
                // here.
                await base.AfterCardChangedPiles(card, oldPileType, source);
                return;
            }
            // 移至消耗堆：减少最大生命
            if (card.Pile.Type == MegaCrit.Sts2.Core.Entities.Cards.PileType.Exhaust &&
                oldPileType != MegaCrit.Sts2.Core.Entities.Cards.PileType.Exhaust)
            {
                // Any move into the exhaust pile from another pile costs one max HP.
                var ownerCreature = Owner.Creature;
                int newMaxHp = Math.Max(1, ownerCreature.MaxHp - 1);
                await CreatureCmd.SetMaxHp(ownerCreature, newMaxHp);
                if (ownerCreature.CurrentHp > newMaxHp)
                    await CreatureCmd.SetCurrentHp(ownerCreature, newMaxHp);
            }

            // 从消耗堆移出：增加最大生命
            if (oldPileType == MegaCrit.Sts2.Core.Entities.Cards.PileType.Exhaust &&
                card.Pile.Type != MegaCrit.Sts2.Core.Entities.Cards.PileType.Exhaust)
            {
                // Leaving the exhaust pile gives the point back; a card going straight from
                // exhaust to the deck passes this check and the deck check below, gaining 2.
                await GainMaxHpSuppressed(Owner.Creature, 1);
            }
            // 进入牌组：增加最大生命
            if (card.Pile.Type == MegaCrit.Sts2.Core.Entities.Cards.PileType.Deck)
            {
                // Each card entering the deck adds one max HP, whatever pile it came from.
                await GainMaxHpSuppressed(Owner.Creature, 1);
            }
            await base.AfterCardChangedPiles(card, oldPileType, source);
        }
        // 卡牌进入战斗：增加最大生命
        public override async Task AfterCardEnteredCombat(CardModel card)
        {
            // One max HP per owned card entering combat; cards of other players are ignored.
            if (card.Owner == Owner)
            {
                await GainMaxHpSuppressed(Owner.Creature, 1);
            }
        }
        // 我方回合结束时，检查是否战败
        public override async Task BeforeSideTurnEnd(PlayerChoiceContext choiceContext, CombatSide side, IEnumerable<Creature> participants)
        {
            // 仅当本角色参与者中才检查
            if (!participants.Contains(Owner.Creature))
                return;

            var drawPile = PileType.Draw.GetPile(Owner);
            var handPile = PileType.Hand.GetPile(Owner);
            var discardPile = PileType.Discard.GetPile(Owner);
            // 三个战斗牌堆全部为空
            if (drawPile.Cards.Count == 0 &&
                handPile.Cards.Count == 0 &&
                discardPile.Cards.Count == 0)
            {
                //播放特效
                BrinovikAnimHelper.PlayDeath();
                // With draw, hand and discard all empty at the end of the owner's side turn, the
                // owner's HP is set to 0.
                await CreatureCmd.SetCurrentHp(Owner.Creature, 0);
            }
        }
        /// <summary>
        /// 战斗胜利钩子：结算奖励
        /// </summary>
        public override async Task AfterCombatVictory(MegaCrit.Sts2.Core.Rooms.CombatRoom room)
        {
            // 抑制战斗结束后的 SetMaxHp 触发额外奖励。
            BrinovikOutCombatManager.SuppressHealTracking = true;
            // The finally block clears the flag even if a command throws, so later heals are
            // tracked again.
            try
            {
                // 战斗结束：最大生命值恢复到1
                await CreatureCmd.SetMaxHp(Owner.Creature, 1);
                // 当前卡牌数加回最大生命（注意抑制，避免被MAX HP钩子计数）
                if (Owner.Deck != null)
                {
                    // Example: with 20 deck cards max HP goes to 1 and then to 21.
                    int currentCardCount = Owner.Deck.Cards.Count;
                    if (currentCardCount > 0)
                    {
                        // GainMaxHpSuppressed clears the flag when it finishes, so the rest of
                        // this try block runs with the flag down until the finally clears it
                        // again.
                        await GainMaxHpSuppressed(Owner.Creature, currentCardCount);
                    }
                }
                // 重置战斗计数器
                _damageCounter = 0;
                InvokeDisplayAmountChanged();
            }
            finally
            {
                BrinovikOutCombatManager.SuppressHealTracking = false;
            }
            // Counts victories seen by this relic; BloodVial adds a reward on every 8th and
            // FakeBloodVial on every 15th, so the 120th victory earns both.
            _combatCount++;
            // Total of extra card rewards earned this victory, summed from the independent checks
            // below.
            int extraRewards = 0;

            //================================
            // 额外：血瓶（每8场战斗额外给卡牌奖励）
            if (Owner.Relics.OfType<BloodVial>().Any() && _combatCount % 8 == 0)
                extraRewards++;
            //================================
            // 额外：伪装血瓶（每15场战斗额外给卡牌奖励）
            if (Owner.Relics.OfType<FakeBloodVial>().Any() && _combatCount % 15 == 0)
                extraRewards++;
            //================================
            // 额外：大钢琴（Boss战后额外给卡牌奖励）
            if (Owner.Relics.OfType<Pantograph>().Any()
                            && Owner.RunState?.CurrentRoom?.RoomType == RoomType.Boss)
                extraRewards++;
            //================================
            // 额外：如果触发回复药水，额外给予卡牌奖励
            if (BrinovikOutCombatManager.WasRegenPotionUsed)
            {
                // The regen-potion flag is consumed here and reset so it earns only one reward.
                extraRewards += 1;
                BrinovikOutCombatManager.WasRegenPotionUsed = false;
            }
            //================================
            bool isBossPantograph = Owner.Relics.OfType<Pantograph>().Any()&& Owner.RunState?.CurrentRoom?.RoomType == RoomType.Boss;
            // Only the Elite branch increments this, so with Pantograph in a boss room the first
            // extra reward uses elite odds and the rest use uniform odds; example: boss win on the
            // 8th combat with BloodVial and Pantograph gives one Elite and one Uniform reward.
            int offered = 0;
            for (int i = 0; i < extraRewards; i++)
            {
                // 仅第一个额外卡牌奖励使用精英率
                if (isBossPantograph && offered == 0)
                {
                    await BrinovikOutCombatManager.OfferCardReward(
                        Owner,
                        MegaCrit.Sts2.Core.Runs.CardRarityOddsType.Elite);
                    offered++;
                }
                else
                {
                    // Extra rewards use uniform rarity odds when the elite case does not apply.
                    await BrinovikOutCombatManager.OfferCardReward(
                        Owner,
                        MegaCrit.Sts2.Core.Runs.CardRarityOddsType.Uniform);
                }
            }
            // 直接结算总奖励（不依赖角色回合）
            await BrinovikOutCombatManager.SettlePendingRewards(Owner);
        }

        // 增加最大生命值
        private async Task GainMaxHpSuppressed(Creature creature, int amount)
        {
            // The flag is raised for the duration of the gain and always cleared in the finally
            // block, whatever its value before the call.
            BrinovikOutCombatManager.SuppressHealTracking = true;
            try
            {
                await CreatureCmd.GainMaxHp(creature, (decimal)amount);
            }
            finally
            {
                BrinovikOutCombatManager.SuppressHealTracking = false;
            }
        }
        // 战斗计数
        private int _combatCount = 0;
    }
}
