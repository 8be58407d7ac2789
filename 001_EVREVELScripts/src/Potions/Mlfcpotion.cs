/*
 * Keeps one saved card as a JSON string. When used in combat on a player, it gives that card back
 * both as a deck copy and as a hand copy. If the potion holds no card itself, it pulls one from
 * the Mlyw relic's entry for its potion slot. After use it clears its own copy and that relic
 * entry. Every read of the card, for the tooltip or for use, runs hydration first, which also
 * caches the slot index that clearing relies on.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Debug.Logger;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Potions;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.MonsterMoves;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Saves.Runs;
using EVREVEL.Scripts.Pools;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.Monsters;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Relics;
using System.Text.Json;
using System.Threading.Tasks;
using STS2RitsuLib.Combat.CardTargeting;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using STS2RitsuLib.Content;
using Godot;
using System.Collections.Generic;

namespace EVREVEL.Scripts.Potions
{
    /// <summary>
    /// 存储的完整卡牌，使用后加入牌组与手牌并清空
    /// </summary>
    [RegisterPotion(typeof(EvrevelPotionPool))]
    public class Mlfcpotion : ModPotionTemplate
    {
        /// <summary>
        /// 稀有度
        /// </summary>
        public override MegaCrit.Sts2.Core.Entities.Potions.PotionRarity Rarity => MegaCrit.Sts2.Core.Entities.Potions.PotionRarity.Token;

        /// <summary>
        /// 战斗中可用
        /// </summary>
        public override MegaCrit.Sts2.Core.Entities.Potions.PotionUsage Usage => MegaCrit.Sts2.Core.Entities.Potions.PotionUsage.CombatOnly;

        /// <summary>
        /// 任意玩家
        /// </summary>
        public override TargetType TargetType => TargetType.AnyPlayer;

        /// <summary>
        /// 不可在战斗中生成
        /// </summary>
        public override bool CanBeGeneratedInCombat => false;

        /// <summary>
        /// 战斗中才能使用
        /// </summary>
        public override bool PassesCustomUsabilityCheck => Owner?.Creature.CombatState != null;

        /// <summary>
        /// 存储的卡牌（序列化为 JSON 保存）
        /// </summary>
        public SerializableCard? StoredCard
        {
            get
            {
                // Empty or whitespace JSON means no card is stored, and it is also what the setter
                // writes for null.
                if (string.IsNullOrWhiteSpace(StoredCardJson))
                {
                    return null;
                }
                try
                {
                    // Deserializes on every read, so each get returns a new object. Edits to it
                    // are lost unless they are written back through the setter.
                    return JsonSerializer.Deserialize<SerializableCard>(StoredCardJson, StoredCardJsonOptions);
                }
                catch
                {
                    // Malformed JSON is treated the same as no card, instead of raising an error
                    // to the caller.
                    return null;
                }
            }
            set => StoredCardJson = value == null
                ? ""
                : JsonSerializer.Serialize(value, StoredCardJsonOptions);
        }

        /// <summary>
        /// 卡牌基础重放次数。
        /// </summary>
        public int StoredBaseReplayCount { get; set; }

        public string StoredCardJson { get; set; } = "";

        /// <summary>
        /// A value of -1 means no slot is recorded. Hydration sets it and clearing resets it.
        /// </summary>
        private int _lastKnownSlotIndex = -1;
        private static readonly JsonSerializerOptions StoredCardJsonOptions = new()
        {
            IncludeFields = true,
            PropertyNameCaseInsensitive = true,
        };

        /// <summary>
        /// 贴图资源路径
        /// </summary>
        public override PotionAssetProfile AssetProfile => new(
            imagePath: "res://EVREVEL/ui/potions/mlfcpotion.png",
            outlinePath: "res://EVREVEL/ui/potions/mlfcpotion.png"
        );

        /// <summary>
        /// 变量表
        /// </summary>
        protected override IEnumerable<DynamicVar> CanonicalVars => [];

        /// <summary>
        /// 悬浮提示
        /// </summary>
        protected override IEnumerable<IHoverTip> AdditionalHoverTips
        {
            get
            {
                // Reading the card here also runs hydration, so just showing the tooltip can pull
                // the card in from the relic.
                var restored = RestoreStoredCard(Owner);
                if (restored != null)
                {
                    yield return HoverTipFactory.FromCard(restored);
                }
            }
        }

        /// <summary>
        /// 使用效果
        /// </summary>
        protected override async Task OnUse(PlayerChoiceContext choiceContext, Creature? target)
        {
            if (Owner?.Creature.CombatState == null)
            {
                return;
            }

            if (target == null || target.Player == null)
            {
                return;
            }

            var combatState = target.Player.Creature.CombatState;
            if (combatState == null)
            {
                return;
            }

            var storedCard = GetStoredSerializableCard();
            if (storedCard == null)
            {
                return;
            }

            // The deck copy is built through the run state for the target player and added first,
            // because the hand copy is linked to it.
            var deckCard = target.Player.RunState.LoadCard(storedCard, target.Player);
            await CardPileCmd.Add(deckCard, PileType.Deck);
            target.Player.Deck.InvokeCardAddFinished();

            // A second, separate model is made from the same data. It gets the stored replay
            // count, points DeckVersion at the deck copy, and is registered with the combat state
            // before it goes to the hand.
            var handCard = CardModel.FromSerializable(storedCard);
            ApplyStoredRuntimeState(handCard);
            handCard.DeckVersion = deckCard;
            combatState.AddCard(handCard, target.Player);
            await CardPileCmd.Add(handCard, PileType.Hand);

            // Clearing happens only after both copies are placed. The early returns above leave
            // the stored card and the relic entry untouched.
            StoredCard = null;
            StoredBaseReplayCount = 0;
            ClearStoredCardFromOwnerSlot();
        }

        private CardModel? RestoreStoredCard(Player? owner)
        {
            var serializableCard = GetStoredSerializableCard();
            if (serializableCard == null)
            {
                return null;
            }

            var card = CardModel.FromSerializable(serializableCard);
            ApplyStoredRuntimeState(card);

            if (owner != null)
            {
                card.Owner = owner;
            }

            return card;
        }

        internal void HydrateStoredCardFromOwnerSlot()
        {
            if (Owner == null)
            {
                return;
            }

            // A negative index means the potion is in none of the owner's slots, and then neither
            // the cache nor the stored card changes.
            var slotIndex = Owner.GetPotionSlotIndex(this);
            if (slotIndex < 0)
            {
                return;
            }

            _lastKnownSlotIndex = slotIndex;
            // A card already held locally takes precedence. Only an empty potion reads from the
            // relic.
            if (StoredCard != null)
            {
                return;
            }

            var relic = Owner.GetRelic<Mlyw>();
            StoredCard = relic?.GetMlfcPotionCard(slotIndex);
            // Without the relic, both values fall back, leaving no card and a replay count of 0.
            StoredBaseReplayCount = relic?.GetMlfcPotionCardBaseReplayCount(slotIndex) ?? 0;
        }

        internal void ClearStoredCardFromOwnerSlot()
        {
            if (Owner == null)
            {
                return;
            }

            // Uses the slot cached by the last hydration, and looks the slot up again only when
            // none is cached. With no valid index the relic is left alone.
            var slotIndex = _lastKnownSlotIndex >= 0
                ? _lastKnownSlotIndex
                : Owner.GetPotionSlotIndex(this);
            if (slotIndex >= 0)
            {
                Owner.GetRelic<Mlyw>()?.ClearMlfcPotionCard(slotIndex);
            }

            _lastKnownSlotIndex = -1;
        }

        private SerializableCard? GetStoredSerializableCard()
        {
            HydrateStoredCardFromOwnerSlot();
            return StoredCard;
        }

        private void ApplyStoredRuntimeState(CardModel card)
        {
            // Used for the tooltip copy and the hand copy. The deck copy from LoadCard does not
            // pass through here.
            card.BaseReplayCount = StoredBaseReplayCount;
        }
    }
}
