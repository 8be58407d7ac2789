/*
 * Defines eleven relics for the EVREVEL relic pool. Each relic derives from ModRelicTemplate and
 * sets its own rarity and icon paths, then overrides the game hooks it needs. Several relics work
 * per combat: entering a CombatRoom re-arms a saved flag or counter, and the owner's next turn
 * start uses it up to add generated, free cards to a pile. Two relics add a flat amount to powered
 * attack damage through ModifyDamageAdditive. Others grant potions or potion slots, react to
 * specific card plays, or use reflection to raise the max upgrade level of the owner's EVREVEL
 * cards. The relics share no state with each other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.Entities.RelicPools;
using MegaCrit.Sts2.Core.Factories;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Rooms;
using MegaCrit.Sts2.Core.Runs;
using MegaCrit.Sts2.Core.Saves.Runs;
using MegaCrit.Sts2.Core.Entities.Relics;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Cards;
using EVREVEL.Scripts.Potions;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Timeline;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.GameActions;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.MonsterMoves.Intents;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Entities.Merchant;
using MegaCrit.Sts2.Core.Map;
using MegaCrit.Sts2.Core.Logging;
using MegaCrit.Sts2.Core.Localization;
using EVREVEL.Scripts.Powers;
namespace EVREVEL.Scripts.Relics;


[RegisterRelic(typeof(EvrevelRelicPool))]
public class Mlmglz : ModRelicTemplate
{
    /// <summary>
    /// Used both for the slot gain and for the "PotionSlots" value shown in the relic text, so the
    /// two always match.
    /// </summary>
    private const int PotionSlotsToAdd = 3;
    /// <summary>
    /// Candidate potion types for the random draws in AfterObtained. There are nine entries, and an
    /// index into this array picks one of them.
    /// </summary>
    private static readonly Type[] MushroomTypes = {
            typeof(Mlgcmg),
            typeof(Mlyymg),
            typeof(Mlmlmg),
            typeof(Mlnqpw),
            typeof(Mlzdys),
            typeof(Mlhmmg),
            typeof(Mlnmmg),
            typeof(Mljrmg),
            typeof(Mlmdmg)
        };

    public override RelicRarity Rarity => RelicRarity.Rare;
    public override bool HasUponPickupEffect => true;

    protected override IEnumerable<DynamicVar> CanonicalVars =>
        new[] { new DynamicVar("PotionSlots", PotionSlotsToAdd) };

    public override RelicAssetProfile AssetProfile => new RelicAssetProfile(
        "res://EVREVEL/ui/relics/mlmglz.png",
        "res://EVREVEL/ui/relics/mlmglz.png",
        "res://EVREVEL/ui/relics/mlmglz.png"
    );

    /// <summary>
    /// Slots are added before the potions are procured, so the three new potions have room to go.
    /// </summary>
    public override async Task AfterObtained()
    {


        await PlayerCmd.GainMaxPotionCount(PotionSlotsToAdd, Owner);


        var rng = Owner.RunState.Rng.Shuffle;
        // Makes three independent draws with the run's Shuffle RNG, so the same potion type can
        // come up more than once. The loop count is a literal 3 and does not read
        // PotionSlotsToAdd.
        for (int i = 0; i < 3; i++)
        {
            int index = rng.NextInt(MushroomTypes.Length);
            var mushroomType = MushroomTypes[index];
            // A generic method needs its type argument at compile time, but here the type is only
            // known at runtime. The code therefore looks up the static TryToProcure overload that
            // takes one Player, closes it over the chosen type, and invokes it. If the lookup
            // returns null, that draw is skipped without any error.
            var method = typeof(PotionCmd).GetMethod("TryToProcure", new Type[] { typeof(Player) });
            if (method != null)
            {
                var genericMethod = method.MakeGenericMethod(mushroomType);
                // The invoke target is null because the method is static. The result is awaited
                // only when it is a Task.
                var task = genericMethod.Invoke(null, new object[] { Owner }) as Task;
                if (task != null) await task;
            }
        }
    }
}

[RegisterRelic(typeof(EvrevelRelicPool))]
public class Mlmlmp : ModRelicTemplate
{
    private const int HealAmount = 3;
    private const int ManaIncrease = 3;

    public override RelicRarity Rarity => RelicRarity.Uncommon;
    protected override IEnumerable<DynamicVar> CanonicalVars => Array.Empty<DynamicVar>();

    public override RelicAssetProfile AssetProfile => new RelicAssetProfile(
        "res://EVREVEL/ui/relics/mlmlmp.png",
        "res://EVREVEL/ui/relics/mlmlmp.png",
        "res://EVREVEL/ui/relics/mlmlmp.png"
    );

    /// <summary>
    /// Fires for every card played in combat. The owner check first ignores cards played by other
    /// players.
    /// </summary>
    public override async Task AfterCardPlayed(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        if (cardPlay.Card.Owner != Owner) return;

        // 检查是否是动幽默 (Mljy) 或 动幽默升级 (Mlcs05ys)
        var card = cardPlay.Card;
        // The "is" checks also match subclasses of Mljy and Mlcs05ys. For either card, the owner
        // heals 3 and then gains 3 mana, in that order.
        if (card is Mljy || card is Mlcs05ys)
        {
            Flash();

            // 治疗
            await CreatureCmd.Heal(Owner.Creature, HealAmount, true);

            // 能量
            await ManaConstants.GainMana(Owner, ManaIncrease);
        }
    }
}

[RegisterRelic(typeof(EvrevelRelicPool))]
public class Mlmmtt : ModRelicTemplate
{
    public override RelicRarity Rarity => RelicRarity.Uncommon;
    protected override IEnumerable<DynamicVar> CanonicalVars => Array.Empty<DynamicVar>();

    public override RelicAssetProfile AssetProfile => new RelicAssetProfile(
        "res://EVREVEL/ui/relics/mlmmtt.png",
        "res://EVREVEL/ui/relics/mlmmtt.png",
        "res://EVREVEL/ui/relics/mlmmtt.png"
    );

    protected override IEnumerable<IHoverTip> AdditionalHoverTips => new IHoverTip[]
    {
            HoverTipFactory.FromPotion<Mlppsl>()
    };

    /// <summary>
    /// Runs before each combat and tries to give the owner one Mlppsl potion. The potion named in
    /// the hover tip is the same one granted here.
    /// </summary>
    public override async Task BeforeCombatStartLate()
    {
        Flash();
        await PotionCmd.TryToProcure<Mlppsl>(Owner);
    }


}




[RegisterRelic(typeof(EvrevelRelicPool))]
[RequireEpoch(typeof(EVREVELAct1Epoch))]
public class Mlrhj : ModRelicTemplate
{
    /// <summary>
    /// This relic has no hooks or variables of its own. It only carries its rarity, its icon and
    /// the epoch requirement.
    /// </summary>
    public override RelicRarity Rarity => RelicRarity.Event;
    protected override IEnumerable<DynamicVar> CanonicalVars => Array.Empty<DynamicVar>();


    public override RelicAssetProfile AssetProfile => new RelicAssetProfile(
        "res://EVREVEL/ui/relics/mlrhj.png",
        "res://EVREVEL/ui/relics/mlrhj.png",
        "res://EVREVEL/ui/relics/mlrhj.png"
    );
}




[RegisterRelic(typeof(EvrevelRelicPool))]
public class Mlsgsj : ModRelicTemplate
{
    public override RelicRarity Rarity => RelicRarity.Event;

    public override RelicAssetProfile AssetProfile => new RelicAssetProfile(
        "res://EVREVEL/ui/relics/mlsgsj.png",
        "res://EVREVEL/ui/relics/mlsgsj.png",
        "res://EVREVEL/ui/relics/mlsgsj.png"
    );


    public override bool ShowCounter => true;
    /// <summary>
    /// The counter on the relic shows the accumulated bonus.
    /// </summary>
    public override int DisplayAmount => EVREVEL_AttackBonus;

    /// <summary>
    /// Starts at 0. AddAttackBonus keeps this value in step with the saved bonus so the description
    /// shows the current amount.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars => new[] { new DynamicVar("ExtraDamage", 0m) };

    /// <summary>
    /// Holds the running bonus as a saved property. Every change made through AddAttackBonus is
    /// also copied into the display variable.
    /// </summary>
    [SavedProperty] public int EVREVEL_AttackBonus { get; set; }


    /// <summary>
    /// Adds the amount to the saved bonus, copies it into "ExtraDamage", and refreshes the counter
    /// and status. A negative amount lowers the bonus. Example: a bonus of 2 plus a call with 3
    /// gives 5, and the relic shows Active.
    /// </summary>
    public void AddAttackBonus(int amount)
    {
        EVREVEL_AttackBonus += amount;
        DynamicVars["ExtraDamage"].BaseValue = EVREVEL_AttackBonus;
        UpdateDisplay();
    }

    private void UpdateDisplay()
    {
        // The relic shows Active only while the bonus is above zero. At zero or below it shows
        // Normal.
        Status = EVREVEL_AttackBonus > 0 ? RelicStatus.Active : RelicStatus.Normal;
        InvokeDisplayAmountChanged();
    }

    public Mlsgsj()
    {
        EVREVEL_AttackBonus = 0;
    }


    /// <summary>
    /// Adds the full bonus only to powered attacks that come from an Attack-type card. The
    /// ownership line rejects a hit only when both the dealer is not the owner's creature and the
    /// card belongs to someone else. Example: with a bonus of 4, the owner's Strike-style attack
    /// card deals 4 more, while a power's non-card damage gets nothing.
    /// </summary>
    public override decimal ModifyDamageAdditive(Creature? target, decimal amount, MegaCrit.Sts2.Core.ValueProps.ValueProp props, Creature? dealer, CardModel? cardSource, CardPlay? cardPlay)
    {
        if (cardSource == null || cardSource.Type != CardType.Attack) return 0m;
        if (!props.IsPoweredAttack()) return 0m;
        if (dealer != Owner.Creature && cardSource.Owner != Owner) return 0m;
        return EVREVEL_AttackBonus;
    }
}






[RegisterRelic(typeof(EvrevelRelicPool))]
public class Mlsmlnj : ModRelicTemplate
{
    public override RelicRarity Rarity => RelicRarity.Event;

    public override RelicAssetProfile AssetProfile => new RelicAssetProfile(
        "res://EVREVEL/ui/relics/mlsmlnj.png",
        "res://EVREVEL/ui/relics/mlsmlnj.png",
        "res://EVREVEL/ui/relics/mlsmlnj.png"
    );

    /// <summary>
    /// This relic has no hooks. Its only behavior is the hover tip that shows the Mlcsyq1 card.
    /// </summary>
    protected override IEnumerable<IHoverTip> AdditionalHoverTips => new IHoverTip[]
    {
            HoverTipFactory.FromCard<Mlcsyq1>(false)
    };
}




[RegisterRelic(typeof(EvrevelRelicPool))]
[RequireEpoch(typeof(EVREVELAct1Epoch))]
public class Mltnlf : ModRelicTemplate
{
    public override RelicRarity Rarity => RelicRarity.Event;
    protected override IEnumerable<DynamicVar> CanonicalVars => Array.Empty<DynamicVar>();

    public override RelicAssetProfile AssetProfile => new RelicAssetProfile(
        "res://EVREVEL/ui/relics/mltnlf.png",
        "res://EVREVEL/ui/relics/mltnlf.png",
        "res://EVREVEL/ui/relics/mltnlf.png"
    );

    protected override IEnumerable<IHoverTip> AdditionalHoverTips => new IHoverTip[]
    {
            HoverTipFactory.FromCard<Mlyjgy>(false)
    };

    /// <summary>
    /// This flag is reset on entering each combat room. It limits the card grant to the owner's
    /// first turn start in that combat.
    /// </summary>
    [SavedProperty]
    private bool HasTriggered { get; set; } = false;

    public override async Task AfterRoomEntered(AbstractRoom room)
    {
        // Only combat rooms reset the flag. Other rooms leave it as it was.
        if (room is CombatRoom)
        {
            HasTriggered = false;
        }
        await Task.CompletedTask;
    }

    public override async Task AfterPlayerTurnStart(PlayerChoiceContext choiceContext, Player player)
    {

        // Both conditions are needed: turn starts of other players are ignored, and once the flag
        // is set, later turns in the same combat do nothing.
        if (player == Owner && !HasTriggered)
        {
            HasTriggered = true;
            Flash();

            var availableCards = new[]
            {
                    ModelDb.Card<Mlyjgy>()
                };

            // Draws one card from a single-entry list using the combat card-generation RNG. The
            // result is therefore always a fresh Mlyjgy.
            var generatedCards = CardFactory.GetForCombat(
                Owner,
                availableCards,
                1,
                Owner.RunState.Rng.CombatCardGeneration
            );

            foreach (var card in generatedCards)
            {
                // The card is upgraded and made free for this combat before it reaches the hand,
                // so it arrives in that state.
                CardCmd.Upgrade(card);
                card.SetToFreeThisCombat();
                var resultCard = await CardPileCmd.AddGeneratedCardToCombat(card, PileType.Hand, Owner, CardPilePosition.Top);
                CardCmd.PreviewCardPileAdd(resultCard);
            }
        }
    }
}




[RegisterRelic(typeof(EvrevelRelicPool))]
[RequireEpoch(typeof(EVREVELAct1Epoch))]
public class Mlwqjp : ModRelicTemplate
{
    public override RelicRarity Rarity => RelicRarity.Uncommon;
    protected override IEnumerable<DynamicVar> CanonicalVars => Array.Empty<DynamicVar>();

    public override RelicAssetProfile AssetProfile => new RelicAssetProfile(
        "res://EVREVEL/ui/relics/mlwqjp.png",
        "res://EVREVEL/ui/relics/mlwqjp.png",
        "res://EVREVEL/ui/relics/mlwqjp.png"
    );

    protected override IEnumerable<IHoverTip> AdditionalHoverTips => new IHoverTip[]
    {
            HoverTipFactory.FromCard<Mlwqdj>(false)
    };

    /// <summary>
    /// A counter rather than a flag. Each combat room sets it to 1, and each qualifying turn start
    /// spends 1, so one grant happens per combat.
    /// </summary>
    [SavedProperty]
    private int TriggerCounter { get; set; } = 0;

    public override async Task AfterRoomEntered(AbstractRoom room)
    {
        if (room is CombatRoom)
        {
            TriggerCounter = 1;
        }
        await Task.CompletedTask;
    }

    public override async Task AfterPlayerTurnStart(PlayerChoiceContext choiceContext, Player player)
    {
        if (player == Owner && TriggerCounter >= 1)
        {
            TriggerCounter--;
            Flash();

            var availableCards = new[]
            {
                    ModelDb.Card<Mlwqdj>()
                };

            var generatedCards = CardFactory.GetForCombat(
                Owner,
                availableCards,
                1,
                Owner.RunState.Rng.CombatCardGeneration
            );

            foreach (var card in generatedCards)
            {
                // The generated Mlwqdj is upgraded, gains Exhaust, and costs nothing this combat.
                // It goes on top of the draw pile, not into the hand.
                CardCmd.Upgrade(card);
                card.AddKeyword(MegaCrit.Sts2.Core.Entities.Cards.CardKeyword.Exhaust);
                card.SetToFreeThisCombat();
                var resultCard = await CardPileCmd.AddGeneratedCardToCombat(card, PileType.Draw, Owner, CardPilePosition.Top);
                CardCmd.PreviewCardPileAdd(resultCard);
            }
        }
    }
}




[RegisterRelic(typeof(EvrevelRelicPool))]
public class Mlwxsj : ModRelicTemplate
{
    public override RelicRarity Rarity => RelicRarity.Event;

    public override RelicAssetProfile AssetProfile => new RelicAssetProfile(
        "res://EVREVEL/ui/relics/mlwxsj.png",
        "res://EVREVEL/ui/relics/mlwxsj.png",
        "res://EVREVEL/ui/relics/mlwxsj.png"
    );

    /// <summary>
    /// Passed as the new max upgrade level so that qualifying cards can keep being upgraded in
    /// practice.
    /// </summary>
    private const int InfiniteUpgradeLevel = 999;


    /// <summary>
    /// Accepts only Attack, Skill or Power cards whose pool's runtime type is exactly
    /// EvrevelCardPool. A null card or null pool is rejected.
    /// </summary>
    private bool IsTargetCard(CardModel card)
    {
        if (card == null) return false;
        if (card.Type != CardType.Attack && card.Type != CardType.Skill && card.Type != CardType.Power)
        {
            return false;
        }
        if (card.Pool == null) return false;
        // An exact type match, so subclasses of EvrevelCardPool do not qualify.
        return card.Pool.GetType() == typeof(EvrevelCardPool);
    }

    /// <summary>
    /// First tries a public method named SetMaxUpgradeLevel on the card's runtime type. If there is
    /// none, it writes a non-public instance int field named _maxUpgradeLevel instead. When neither
    /// is found, the card is left unchanged without any error.
    /// </summary>
    private void SetCardMaxUpgradeLevel(CardModel card)
    {
        if (card == null) return;


        var method = card.GetType().GetMethod("SetMaxUpgradeLevel");
        if (method != null)
        {
            method.Invoke(card, new object[] { InfiniteUpgradeLevel });
        }
        else
        {

            var field = card.GetType().GetField("_maxUpgradeLevel",
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            if (field != null && field.FieldType == typeof(int))
            {
                field.SetValue(card, InfiniteUpgradeLevel);
            }
        }
    }


    /// <summary>
    /// Applies the change to every qualifying card in all of the player's piles when the relic is
    /// obtained. Cards added later are handled by the three hooks below.
    /// </summary>
    private void ModifyAllCardsInDeck(Player player)
    {
        if (player == null) return;


        foreach (var pile in player.Piles)
        {
            // The loop runs over a copied list, so it does not enumerate the pile's live
            // collection.
            var cardsCopy = pile.Cards.ToList();
            foreach (var card in cardsCopy)
            {
                if (IsTargetCard(card))
                {
                    SetCardMaxUpgradeLevel(card);
                }
            }
        }
    }

    public override async Task AfterObtained()
    {
        ModifyAllCardsInDeck(Owner);
        await Task.CompletedTask;
    }

    /// <summary>
    /// Changes the incoming card in place. It returns false with newCard set to null, so the card
    /// itself is kept and nothing replaces it.
    /// </summary>
    public override bool TryModifyCardBeingAddedToDeck(CardModel card, out CardModel? newCard)
    {
        newCard = null;
        if (card.Owner != Owner) return false;
        if (!IsTargetCard(card)) return false;

        SetCardMaxUpgradeLevel(card);
        return false;
    }

    /// <summary>
    /// Updates reward cards before the owner sees them. It returns true for the owner even when no
    /// card qualified.
    /// </summary>
    public override bool TryModifyCardRewardOptionsLate(Player player, List<CardCreationResult> cardRewards,
        CardCreationOptions options)
    {
        if (player != Owner) return false;

        foreach (var result in cardRewards)
        {
            if (result.Card != null && IsTargetCard(result.Card))
            {
                SetCardMaxUpgradeLevel(result.Card);
            }
        }
        return true;
    }

    /// <summary>
    /// Applies the same change to shop cards, so every way a card can reach the deck gets the
    /// raised limit.
    /// </summary>
    public override void ModifyMerchantCardCreationResults(Player player, List<CardCreationResult> cards)
    {
        if (player != Owner) return;

        foreach (var result in cards)
        {
            if (result.Card != null && IsTargetCard(result.Card))
            {
                SetCardMaxUpgradeLevel(result.Card);
            }
        }
    }
}




[RegisterRelic(typeof(EvrevelRelicPool))]
public class Mlxhs : ModRelicTemplate
{
    private const int MlyqIncrease = 3;
    private const int CardsToGenerate = 3;

    public override RelicRarity Rarity => RelicRarity.Uncommon;
    protected override IEnumerable<DynamicVar> CanonicalVars => Array.Empty<DynamicVar>();

    public override RelicAssetProfile AssetProfile => new RelicAssetProfile(
        "res://EVREVEL/ui/relics/mlxhs.png",
        "res://EVREVEL/ui/relics/mlxhs.png",
        "res://EVREVEL/ui/relics/mlxhs.png"
    );

    [SavedProperty]
    private int TriggerCounter { get; set; } = 0;

    public override async Task AfterRoomEntered(AbstractRoom room)
    {
        if (room is CombatRoom)
        {
            TriggerCounter = 1;
        }
        await Task.CompletedTask;
    }

    public override async Task AfterPlayerTurnStart(PlayerChoiceContext choiceContext, Player player)
    {
        if (player == Owner && TriggerCounter >= 1)
        {
            TriggerCounter--;
            Flash();

            // Applies 3 Mlyq to the owner's own creature, with the owner as the source and no card
            // source. This happens before the cards are generated.
            await PowerCmd.Apply<Mlyq>(
                choiceContext,
                Owner.Creature,
                MlyqIncrease,
                Owner.Creature,
                null
            );

            // Builds the candidate list from the owner character's unlocked pool cards, under the
            // run's multiplayer card constraint. Only cards whose canonical keywords include Yqtx
            // are kept; a null keyword list counts as not matching.
            var availableCards = Owner.Character.CardPool.GetUnlockedCards(
                Owner.UnlockState,
                Owner.RunState.CardMultiplayerConstraint
            ).Where(c => c.CanonicalKeywords != null && c.CanonicalKeywords.Contains(MyKeywords.Yqtx)).ToList();

            // Picks 3 cards from the filtered list with the combat card-generation RNG. Each one
            // is made free this combat and placed on top of the hand.
            var generatedCards = CardFactory.GetForCombat(
                Owner,
                availableCards,
                CardsToGenerate,
                Owner.RunState.Rng.CombatCardGeneration
            );

            foreach (var card in generatedCards)
            {
                card.SetToFreeThisCombat();
                var resultCard = await CardPileCmd.AddGeneratedCardToCombat(card, PileType.Hand, Owner, CardPilePosition.Top);
                CardCmd.PreviewCardPileAdd(resultCard);
            }
        }
    }
}




[RegisterRelic(typeof(EvrevelRelicPool))]
public class Mlxtd : ModRelicTemplate
{
    public override RelicRarity Rarity => RelicRarity.Event;

    /// <summary>
    /// The 5 in this variable is the bonus added to qualifying hits, so editing it changes both the
    /// description and the damage.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars =>
        new[] { new DamageVar(5m, ValueProp.Move) };

    public override RelicAssetProfile AssetProfile => new RelicAssetProfile(
        "res://EVREVEL/ui/relics/mlxtd.png",
        "res://EVREVEL/ui/relics/mlxtd.png",
        "res://EVREVEL/ui/relics/mlxtd.png"
    );

    public override decimal ModifyDamageAdditive(Creature? target, decimal amount, MegaCrit.Sts2.Core.ValueProps.ValueProp props, Creature? dealer, CardModel? cardSource, CardPlay? cardPlay)
    {
        // The "!= true" comparison treats a null card source, a null keyword list, or a missing
        // Mlfl keyword all as "no bonus". Past this line, cardSource is known to be non-null.
        if (cardSource?.CanonicalKeywords?.Contains(MyKeywords.Mlfl) != true) return 0m;
        if (!props.IsPoweredAttack()) return 0m;
        // Uses the same ownership rule as Mlsgsj: a hit is skipped only when neither the dealer
        // nor the card belongs to the owner. Example: the owner's Mlfl card dealing 8 powered
        // attack damage deals 13.
        if (dealer != Owner.Creature && cardSource.Owner != Owner) return 0m;
        return DynamicVars.Damage.BaseValue;
    }
}
