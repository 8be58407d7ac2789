/*
 * A rare power card that, when played, asks the player to pick one other card from hand. It stores
 * that card in a new Mlfcpotion and then removes the card from combat and from the deck. It can
 * only be played while a potion slot is free and another card is in hand, and OnPlay checks the
 * slot again after the choice. The stored card data is written onto the potion before and after
 * procurement, and is also passed to the Mlyw relic by slot index.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.CardSelection;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Potions;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Saves.Runs;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Potions;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Relics;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using STS2RitsuLib.Combat.SecondaryResources;

namespace EVREVEL.Scripts.Cards
{
    /// <summary>
    /// Registered into the EVREVEL card pool. Playing it turns one other hand card into a stored
    /// potion and removes that card from both combat and the deck.
    /// </summary>
    [RegisterCard(typeof(EvrevelCardPool))]
    public class Mlfc : ModCardTemplate
    {
        public Mlfc() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
        {
            // Registers the secondary mana cost of 3 alongside the energy cost passed to the base
            // constructor.
            this.SecondaryCosts().Set(ManaConstants.FullId, BaseManaCost);
        }
        private const int energyCost = 1;
        private const CardType type = CardType.Power;
        private const CardRarity rarity = CardRarity.Rare;
        private const TargetType targetType = TargetType.Self;
        private const bool shouldShowInCardLibrary = true;
        private const int BaseManaCost = 3;

        /// <summary>
        /// Saved with the card so a raised upgrade cap survives save and load; MaxUpgradeLevel
        /// reads the same field.
        /// </summary>
        [SavedProperty]
        public int SavedMaxUpgradeLevel
        {
            get => _maxUpgradeLevel;
            set => _maxUpgradeLevel = value;
        }

        public override int MaxUpgradeLevel => _maxUpgradeLevel;

        public void SetMaxUpgradeLevel(int value)
        {
            _maxUpgradeLevel = value;
        }
        private int _maxUpgradeLevel = 1;
        public override IEnumerable<CardKeyword> CanonicalKeywords => new[] { MyKeywords.Mltx };

        protected override IEnumerable<IHoverTip> AdditionalHoverTips => new IHoverTip[0];
        protected override IEnumerable<DynamicVar> CanonicalVars
        {
            get
            {
                return new DynamicVar[]
                {
                    new DynamicVar("EVREVEL-MLFC-EXTRA", 0m),
                    ModCardVars.Computed(
                        "ManaCost",
                        BaseManaCost,
                        (card, _) =>
                        {
                            // With no owner or creature the amount falls back to 0 and the full
                            // cost of 3 is shown. Otherwise an Mlxhtz amount of 2 gives 3 - 2 = 1,
                            // and any amount of 3 or more is clamped to 0.
                            var owner = card?.Owner?.Creature;
                            var mlxhtzAmount = owner?.GetPowerAmount<Mlxhtz>() ?? 0;
                            return mlxhtzAmount > 0 ? Math.Max(0, BaseManaCost - mlxhtzAmount) : BaseManaCost;
                        })
                };
            }
        }

        public override CardAssetProfile AssetProfile => new(
            CardImagePath: "res://EVREVEL/ui/cards/mlfc.png",
            FramePath: "res://EVREVEL/ui/kakuang/power.png"
        );

        // 游玩条件：1) 完整有效 2) 药水槽有空位 3) 手牌中有其他牌
        protected override bool IsPlayable
        {
            get
            {
                if (!base.IsPlayable) return false;
                if (!Owner.HasOpenPotionSlots) return false;
                // Any card other than this exact instance counts, so a second copy of this card in
                // hand also satisfies the check.
                var hasOtherHandCard = PileType.Hand.GetPile(Owner).Cards.Any(IsValidStoredCard);
                return hasOtherHandCard;
            }
        }

        private bool IsValidStoredCard(CardModel card)
        {
            return !ReferenceEquals(card, this);
        }

        protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
        {
            var prefs = new CardSelectorPrefs(
               new LocString("cards", "MLFC_SELECT_TITLE"), 1);
            var selectedCards = await CardSelectCmd.FromHand(choiceContext, Owner, prefs, IsValidStoredCard, this);
            var selectedCard = selectedCards.FirstOrDefault();
            if (selectedCard is null)
            {
                return;
            }

            // The slot is checked again after the choice; if none is free the method returns
            // before anything is stored or removed, so the picked card stays in hand.
            if (!Owner.HasOpenPotionSlots)
            {
                return;
            }

            // 保存卡牌信息
            var storedCard = selectedCard.ToSerializable();
            // The serialized card and its base replay count are both taken while the card is still
            // in play, before the removal steps at the end.
            var storedBaseReplayCount = selectedCard.BaseReplayCount;
            
            // 先创建药水并设置卡牌数据，然后获取药水
            var potion = (Mlfcpotion)ModelDb.Potion<Mlfcpotion>().ToMutable();
            potion.StoredCard = storedCard;
            potion.StoredBaseReplayCount = storedBaseReplayCount;
            
            // 获取药水
            var procureResult = await PotionCmd.TryToProcure(potion, Owner);
            // If the potion cannot be procured, nothing further happens: no relic record, no
            // animation and no removal.
            if (!procureResult.success)
            {
                return;
            }

            // 再次确保 StoredCard 已设置（以防万一）
            if (procureResult.potion is Mlfcpotion procuredPotion)
            {
                procuredPotion.StoredCard = storedCard;
                procuredPotion.StoredBaseReplayCount = storedBaseReplayCount;
            }

            // 通知遗物存储卡牌数据（用于存档）
            var potionSlot = Owner.GetPotionSlotIndex(procureResult.potion);
            // A negative index means the potion was not found in a slot, and the relic record is
            // skipped; a missing Mlyw relic skips it too.
            if (potionSlot >= 0)
{
                Owner.GetRelic<Mlyw>()?.StoreMlfcPotionCard(potionSlot, storedCard, storedBaseReplayCount);
}

            await CreatureCmd.TriggerAnim(
                Owner.Creature,
                EvrevelCharacter.ResolveAnim(Owner, "jsbuff"),
                Owner.Character.CastAnimDelay);

            // 移除卡牌（战斗内和牌组中）
            CardCmd.ClearAffliction(selectedCard);
            // Removal comes only after the potion and relic steps succeed. The deck copy is
            // removed only when the card has one, and the deck's remove-finished event is raised
            // right after that.
            await CardPileCmd.RemoveFromCombat(selectedCard, fromHandInAllCases: false);
            if (selectedCard.DeckVersion != null)
            {
                await CardPileCmd.RemoveFromDeck(selectedCard.DeckVersion);
                Owner.Deck.InvokeCardRemoveFinished();
            }
        }

        protected override void OnUpgrade()
        {
            // 升级后消耗减1
            if (EnergyCost.Canonical > 0)
            {
                // Lowers the energy cost from 1 to 0, and the guard keeps a cost of 0 from going
                // negative; the mana cost of 3 is unchanged.
                EnergyCost.UpgradeBy(-1);
            }
        }
    }
}
