/*
 * Ties the owner's max HP to their card count and turns HP loss into card exhaustion. In combat,
 * ModifyHpLostAfterOsty zeroes the owner's HP loss and stores it in _pendingDamage.
 * AfterDamageReceived then adds it to _damageCounter and exhausts one random card per 5 points.
 * Cards leaving play cost 1 max HP, while cards returning from exhaust, joining the deck or
 * entering combat add 1. Outside combat, stored damage is passed to BrinovikOutCombatManager, and
 * the shared SuppressHealTracking flag is raised around the relic's own max-HP changes. After a
 * victory, max HP is rebuilt from deck size and extra card rewards are offered and settled.
 */
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Entities.Relics;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Logging;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Cards;
using MegaCrit.Sts2.Core.Models.Relics;
using MegaCrit.Sts2.Core.Rewards;
using MegaCrit.Sts2.Core.Rooms;
using MegaCrit.Sts2.Core.Rooms.Routing;
using MegaCrit.Sts2.Core.Runs;
using MegaCrit.Sts2.Core.ValueProps;
using Brinovik.BrinovikCode.Charaters;

using Godot;
using BaseLib.Abstracts;
using BaseLib.Utils;


namespace Brinovik.BrinovikCode.Relic;

[Pool(typeof(BrinovikRelicPool))]
public class Lust_God : BrinovikRelics
    {
        /// <summary>
        /// Damage gathered toward the next 5-point threshold; it is reset on entering a combat room
        /// and after victory.
        /// </summary>
        private decimal _damageCounter = 0m;
        /// <summary>
        /// Written by ModifyHpLostAfterOsty and consumed by the following AfterDamageReceived for
        /// the owner, so those two calls must run in that order.
        /// </summary>
        private decimal _pendingDamage = 0m;
        /// <summary>
        /// Counts victories with this relic; it drives the periodic BloodVial and FakeBloodVial
        /// rewards.
        /// </summary>
        private int _combatCount = 0;
        public override bool ShowCounter => true;
        /// <summary>
        /// The cast truncates, so a counter of 3.5 shows as 3.
        /// </summary>
        public override int DisplayAmount => (int)_damageCounter;
        public override RelicRarity Rarity => RelicRarity.Starter;

        public override string PackedIconPath => "res://Brinovik/Images/Relics/lust_god.png";
    	protected override string PackedIconOutlinePath => "res://Brinovik/Images/Relics/lust_god.png";
    	protected override string BigIconPath => "res://Brinovik/Images/Relics/lust_god.png";
        public override bool HasUponPickupEffect => true;

	public override RelicModel? GetUpgradeReplacement() => ModelDb.Relic<Lust_God_UP>();
	public override async Task AfterObtained()
	{
		BrinovikOutCombatManager.CurrentPlayer = Owner;
		// A missing owner or deck counts as zero cards and skips the gain.
		int currentCardCount = Owner?.Deck?.Cards.Count ?? 0;
		if (currentCardCount > 0)
		{
			await GainMaxHpSuppressed(Owner!.Creature, currentCardCount);
		}
		await base.AfterObtained();
	}

		/// <summary>
		/// Returns true only for the owner. It adds one 3-card monster-room reward, or two when
		/// RegalPillow is held, and leaves tracking suppressed until AfterRestSiteHeal clears it.
		/// </summary>
		public override bool TryModifyRestSiteHealRewards(Player player, List<Reward> rewards, bool isMimicked)
		{
			if (player != Owner) return false;

			BrinovikOutCombatManager.SuppressHealTracking = true;
			rewards.Add(new CardReward(CardCreationOptions.ForRoom(player, RoomType.Monster), 3, Owner));
			this.Flash();

			if (Owner.Relics.OfType<RegalPillow>().Any())
			{
				rewards.Add(new CardReward(CardCreationOptions.ForRoom(player, RoomType.Monster), 3, Owner));
			}

			return true;
		}

		/// <summary>
		/// Leaves the heal unchanged and only stops the owner's rest heal from being tracked.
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
			BrinovikOutCombatManager.SuppressHealTracking = false;
			return Task.CompletedTask;
		}

		public override Task AfterRoomEntered(AbstractRoom room)
		{
			BrinovikOutCombatManager.CurrentPlayer = Owner;
			// Clears the flag on every room entry, so a suppression left set earlier does not
			// carry over.
			BrinovikOutCombatManager.SuppressHealTracking = false;

			if (room is not CombatRoom)
			{
				BrinovikOutCombatManager.SettlePendingRewards(Owner);
			}

			if (room is CombatRoom)
			{
				_damageCounter = 0m;
				this.InvokeDisplayAmountChanged();
			}
			return Task.CompletedTask;
		}

		/// <summary>
		/// Every non-power card the owner plays in combat is exhausted, which costs 1 max HP
		/// through AfterCardChangedPiles.
		/// </summary>
		public override async Task AfterCardPlayed(PlayerChoiceContext context, CardPlay cardPlay)
		{
			if (CombatManager.Instance.IsInProgress && cardPlay.Card.Owner == Owner)
			{
				var card = cardPlay.Card;
				// Powers, cards already in exhaust and cards already out of the combat (no pile) are
				// skipped so nothing is exhausted twice.
				if (card.Type != CardType.Power && card.Pile is { Type: not PileType.Exhaust })
				{
					await CardCmd.Exhaust(context, card);
				}
			}
		}

		/// <summary>
		/// Returning 0 means the game applies no HP loss to the owner; the real amount only feeds
		/// the counter. Example: a loss of 7 with a TungstenRod reduction of 1 gives 6. A
		/// BeatingRemnant with MaxHpLoss 20 and 16 already taken caps this at 4, so 4 is stored.
		/// </summary>
		public override decimal ModifyHpLostAfterOsty(Creature target, decimal amount, ValueProp props, Creature? dealer, CardModel? cardSource)
		{
			if (!CombatManager.Instance.IsInProgress)
			{
				if (target == Owner.Creature)
				{
					_pendingDamage = amount;
					return 0m;
				}
				return amount;
			}

			if (target != Owner.Creature) return amount;

			decimal actualAmount = amount;

			var tungstenRod = Owner.Relics.OfType<TungstenRod>().FirstOrDefault();
			if (tungstenRod != null)
			{
				decimal reduction = tungstenRod.DynamicVars["HpLossReduction"].BaseValue;
				actualAmount = Math.Max(0m, actualAmount - reduction);
			}

			var beatingRemnant = Owner.Relics.OfType<BeatingRemnant>().FirstOrDefault();
			if (beatingRemnant != null)
			{
				// Reads the remnant's private per-turn total by reflection; if the field is not
				// found, no cap is applied.
				var field = typeof(BeatingRemnant).GetField("_damageReceivedThisTurn",
					System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
				if (field != null)
				{
					decimal accumulated = (decimal)field.GetValue(beatingRemnant)!;
					decimal maxLoss = beatingRemnant.DynamicVars["MaxHpLoss"].BaseValue;
					decimal remaining = maxLoss - accumulated;
					if (remaining <= 0m) actualAmount = 0m;
					else actualAmount = Math.Min(actualAmount, remaining);
				}
			}

			_pendingDamage = actualAmount;
			return 0m;
		}

		public override async Task AfterDamageReceived(
			PlayerChoiceContext choiceContext,
			Creature target,
			DamageResult result,
			ValueProp props,
			Creature? dealer,
			CardModel? cardSource)
		{
			// Outside combat, the stored loss is handed to the out-of-combat manager instead of
			// the counter.
			if (!CombatManager.Instance.IsInProgress)
			{
				if (target == Owner.Creature && _pendingDamage > 0)
				{
					var dmg = _pendingDamage;
					_pendingDamage = 0m;
					await BrinovikOutCombatManager.TrackOutCombatDamage(Owner, dmg);
				}
				return;
			}

			if (target != Owner.Creature) return;

			if (_pendingDamage > 0)
			{
				_damageCounter += _pendingDamage;
				_pendingDamage = 0m;

				// Example: a counter of 3 plus 8 pending gives 11, so two cards are exhausted and
				// 1 remains.
				while (_damageCounter >= 5)
				{
					_damageCounter -= 5;
					await ConsumeRandomCard(choiceContext);
				}
				this.InvokeDisplayAmountChanged();
			}

			// The relic flashes on any damage to the owner in combat, even when nothing was
			// pending.
			Flash();
		}

		/// <summary>
		/// Draws from the draw pile first, then the discard pile, then the hand, using the combat
		/// card-selection RNG. The hit animation plays even when all three piles are empty and
		/// nothing is exhausted.
		/// </summary>
		private async Task ConsumeRandomCard(PlayerChoiceContext choiceContext)
		{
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
				await CardCmd.Exhaust(choiceContext, cardToExhaust);
			}
		}


		public override async Task AfterCardChangedPiles(CardModel card, PileType oldPileType, AbstractModel? source)
		{
			if (Owner == null || Owner.Creature.IsDead || card?.Owner != Owner) return;

			// A card with no pile has left play entirely; it costs 1 max HP unless it came from
			// exhaust, where that loss was already paid.
			if (card.Pile == null)
			{
				if (oldPileType != PileType.Exhaust)
				{
					var ownerCreature = Owner.Creature;
					// Max HP never drops below 1, and current HP is clamped down to the new
					// maximum.
					int newMaxHp = Math.Max(1, ownerCreature.MaxHp - 1);
					await CreatureCmd.SetMaxHp(ownerCreature, newMaxHp);
					if (ownerCreature.CurrentHp > newMaxHp)
						await CreatureCmd.SetCurrentHp(ownerCreature, newMaxHp);
				}
				await base.AfterCardChangedPiles(card, oldPileType, source);
				return;
			}

			if (card.Pile.Type == PileType.Exhaust && oldPileType != PileType.Exhaust)
			{
				var ownerCreature = Owner.Creature;
				int newMaxHp = Math.Max(1, ownerCreature.MaxHp - 1);
				await CreatureCmd.SetMaxHp(ownerCreature, newMaxHp);
				if (ownerCreature.CurrentHp > newMaxHp)
					await CreatureCmd.SetCurrentHp(ownerCreature, newMaxHp);
			}

			// 从消耗堆移出 → MaxHP+1
			if (oldPileType == PileType.Exhaust && card.Pile.Type != PileType.Exhaust)
			{
				// A card moving from exhaust straight into the deck also meets the deck check
				// below, for a total gain of 2.
				await GainMaxHpSuppressed(Owner.Creature, 1);
			}

			// Any card arriving in the deck pile, such as a newly added card, raises max HP by 1.
			if (card.Pile.Type == PileType.Deck)
			{
				await GainMaxHpSuppressed(Owner.Creature, 1);
			}

			await base.AfterCardChangedPiles(card, oldPileType, source);
		}

		public override async Task AfterCardEnteredCombat(CardModel card)
		{
        if (card.Owner == Owner)
        {
			// Each owned card that enters combat adds 1 max HP.
			await GainMaxHpSuppressed(Owner.Creature, 1);
		}
		}

		public override async Task BeforeSideTurnEnd(
			PlayerChoiceContext choiceContext,
			CombatSide side,
			IEnumerable<Creature> participants)
		{
			if (!participants.Contains(Owner.Creature)) return;

			var drawPile = PileType.Draw.GetPile(Owner);
			var handPile = PileType.Hand.GetPile(Owner);
			var discardPile = PileType.Discard.GetPile(Owner);

			// With no cards left in draw, hand or discard at the end of the owner's side turn, the
			// owner's HP is set to 0.
			if (drawPile.Cards.Count == 0
     			&&	handPile.Cards.Count == 0
     			&&	discardPile.Cards.Count == 0)
			{
				BrinovikAnimHelper.PlayDeath();
				await CreatureCmd.SetCurrentHp(Owner.Creature, 0m);
			}
		}

		public override async Task AfterCombatVictory(CombatRoom room)
		{
			BrinovikOutCombatManager.SuppressHealTracking = true;
			try
			{
				// Max HP is set to 1 and then raised by the deck size, so a 20-card deck gives 21.
				// GainMaxHpSuppressed clears the flag on return, so the counter reset below runs
				// unsuppressed.
				await CreatureCmd.SetMaxHp(Owner.Creature, 1m);
				if (Owner?.Deck != null)
				{
					int currentCardCount = Owner.Deck.Cards.Count;
					if (currentCardCount > 0)
					{
						await GainMaxHpSuppressed(Owner.Creature, currentCardCount);
					}
				}
				_damageCounter = 0m;
				this.InvokeDisplayAmountChanged();
			}
			finally
			{
				BrinovikOutCombatManager.SuppressHealTracking = false;
			}

			// 血瓶
			_combatCount++;
			int extraRewards = 0;
			// BloodVial adds a reward every 8th victory and FakeBloodVial every 15th, so the 120th
			// victory with both adds two.
			if (Owner.Relics.OfType<BloodVial>().Any() && (_combatCount % 8) == 0)
				extraRewards++;
			if (Owner.Relics.OfType<FakeBloodVial>().Any() && (_combatCount % 15) == 0)
				extraRewards++;

			if (Owner.Relics.OfType<Pantograph>().Any() && Owner.RunState?.CurrentRoom?.RoomType == RoomType.Boss)
				extraRewards++;

			// The regen-potion flag is consumed here so it grants only one reward.
			if (BrinovikOutCombatManager.WasRegenPotionUsed)
			{
				extraRewards++;
				BrinovikOutCombatManager.WasRegenPotionUsed = false;
			}

			bool isBossPantograph = Owner.Relics.OfType<Pantograph>().Any()
			                        && Owner.RunState?.CurrentRoom?.RoomType == RoomType.Boss;
			int offered = 0;
			for (int i = 0; i < extraRewards; i++)
			{
				// With Pantograph in a boss room, the first extra reward uses boss odds and the
				// rest use regular odds.
				if (isBossPantograph && offered == 0)
				{
					await BrinovikOutCombatManager.OfferCardReward(Owner, CardRarityOddsType.BossEncounter);
					offered++;
				}
				else
				{
					await BrinovikOutCombatManager.OfferCardReward(Owner, CardRarityOddsType.RegularEncounter);
				}
			}
			await BrinovikOutCombatManager.SettlePendingRewards(Owner);
		}

		// 封印当次 GainMaxHp，避免被计入外战伤害
		private async Task GainMaxHpSuppressed(Creature creature, int amount)
		{
		BrinovikOutCombatManager.SuppressHealTracking = true;
		try
		{
			// The flag is cleared even if the gain throws. It is reset to false rather than
			// restored to its prior value.
			await CreatureCmd.GainMaxHp(creature, amount);
		}
		finally
		{
			BrinovikOutCombatManager.SuppressHealTracking = false;
		}
		}
    }
