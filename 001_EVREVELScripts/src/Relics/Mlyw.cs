/*
 * An event-rarity relic that carries one character's run-long state between combats: a stored
 * Mlnl1 count, a mana pool with a growing cap, a room counter, a 40-slot CG unlock string and
 * JSON-encoded cards keyed by potion slot. Saved properties hold this state; at combat end the
 * Mlnl1 power amount and the last combat mana are read back into them, and on entering a combat
 * room they are reapplied as a secondary resource and powers. Mana setters push the stored value
 * to up to four companion relics' displays, while the Mlnl1 and room counters feed the main and
 * corner labels. The relic also hooks hand size, mana gain and cap, hurt animations, a card added
 * each turn, a Cspy exhaust roll, extra turns via Mlewhh, CG unlocks on monster deaths and an
 * extra rest-site option.
 */
using Godot;
using MegaCrit.Sts2.Core.CardSelection;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Context;
using MegaCrit.Sts2.Core.DevConsole;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Merchant;
using MegaCrit.Sts2.Core.Entities.Multiplayer;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.Entities.Relics;
using MegaCrit.Sts2.Core.Entities.RestSite;
using MegaCrit.Sts2.Core.Entities.Rewards;
using MegaCrit.Sts2.Core.Entities.Rooms;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Logging;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Cards;
using MegaCrit.Sts2.Core.Models.Characters;
using MegaCrit.Sts2.Core.Models.Monsters;
using MegaCrit.Sts2.Core.Models.Orbs;
using MegaCrit.Sts2.Core.Models.Potions;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.Nodes;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Nodes.Vfx.Backgrounds;
using MegaCrit.Sts2.Core.Random;
using MegaCrit.Sts2.Core.Rooms;
using MegaCrit.Sts2.Core.Runs;
using MegaCrit.Sts2.Core.Saves.Runs;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.Cards;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Potions;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.RestSite;
using STS2RitsuLib.Combat.HandSize;
using STS2RitsuLib.Combat.SecondaryResources;
using STS2RitsuLib.Combat.Ui.ExtraCornerAmountLabels;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Localization;
using STS2RitsuLib.Paths;
using STS2RitsuLib.Scaffolding.Content;
using STS2RitsuLib.Ui.Toast;
using STS2RitsuLib.Utils;
using System.Text.Json;
namespace EVREVEL.Scripts.Relics;

[RegisterRelic(typeof(EvrevelRelicPool))]
public class Mlyw : ModRelicTemplate, IMaxHandSizeModifier, ISecondaryResourceHookListener, IRelicExtraIconAmountLabelSpecsProvider
{
    /// <summary>
    /// Last mana amount seen for the owner during combat; AfterSecondaryResourceChanged updates it,
    /// and AfterCombatEnd folds it into StoredCurrentMana (capped) and resets it to 0.
    /// </summary>
    private int _combatMana = 0;
    /// <summary>
    /// Backing field for EVREVEL_StoredMlnl1; it starts at 2, so a fresh relic shows 2 on its
    /// counter and applies 2 stacks in its first combat room.
    /// </summary>
    private int _evrevelStoredMlnl1 = 2;
    /// <summary>
    /// Cap on stored mana, and the value ModifyMaxSecondaryResource raises the mana maximum to;
    /// AfterCombatEnd grows it by 1, 2 or 3 depending on the room type.
    /// </summary>
    private int _maxMana = 10;
    /// <summary>
    /// Mana kept between combats; the property setter never lets it exceed _maxMana.
    /// </summary>
    private int _storedCurrentMana = 0;
    /// <summary>
    /// Width of the CG unlock string; each character position stands for one CG index from 0 to 39.
    /// </summary>
    private const int TotalCgCount = 40;
    /// <summary>
    /// Not a saved property, so it only lives as long as this instance; it stops AfterRoomEntered
    /// from rewriting the CG string on every room once the setting-driven unlock has run.
    /// </summary>
    private bool _cgAllUnlocked = false;
    /// <summary>
    /// One of these is picked uniformly at random on each hit that gets past block.
    /// </summary>
    private static readonly string[] HurtSounds =
    [
        "res://EVREVEL/sounds/mlhurt0.wav",
        "res://EVREVEL/sounds/mlhurt1.wav",
        "res://EVREVEL/sounds/mlhurt2.wav",
        "res://EVREVEL/sounds/mlhurt3.wav"
    ];

    /// <summary>
    /// IncludeFields makes public fields serialize and deserialize alongside properties, and
    /// case-insensitive names let keys that differ only in case still bind.
    /// </summary>
    private static readonly JsonSerializerOptions MlfcPotionCardJsonOptions = new()
    {
        IncludeFields = true,
        PropertyNameCaseInsensitive = true
    };

    /// <summary>
    /// One card stored against a potion slot; a list of these is the whole content of
    /// MlfcPotionCardsJson, and SlotIndex acts as the key for every lookup.
    /// </summary>
    private sealed class MlfcPotionCardSaveEntry
    {
        public int SlotIndex { get; set; }
        public SerializableCard? Card { get; set; }
        public int BaseReplayCount { get; set; }
    }

    public override RelicRarity Rarity => RelicRarity.Event;
    
    [SavedProperty]
    public int EVREVEL_StoredMlnl1
    {
        // DisplayAmount reads this value, so the relic's main counter always shows it.
        get => _evrevelStoredMlnl1;
        set
        {
            // The display-changed event fires only on a real change, so assigning the same value
            // again does nothing.
            if (_evrevelStoredMlnl1 != value)
            {
                _evrevelStoredMlnl1 = value;
                InvokeDisplayAmountChanged();
            }
        }
    }

    [SavedProperty]
    public int MaxMana
    {
        get => _maxMana;
        set
        {
            // Changing the cap pushes the stored current mana to the companion displays, just as
            // changing the current value does.
            if (_maxMana != value)
            {
                _maxMana = value;
                NotifyManaChanged();
            }
        }
    }

    [SavedProperty]
    public int StoredCurrentMana
    {
        get => _storedCurrentMana;
        set
        {
            // Only an upper bound is applied: with a cap of 10, assigning 14 stores 10.
            var boundedValue = Math.Min(value, _maxMana);
            if (_storedCurrentMana != boundedValue)
            {
                _storedCurrentMana = boundedValue;
                NotifyManaChanged();
            }
        }
    }

    /// <summary>
    /// Counts rooms toward the next Mlnl1 increment; AfterRoomEntered wraps it back to 0 at 10, and
    /// the corner label shows it.
    /// </summary>
    [SavedProperty]
    public int RoomsEntered { get; set; }

    /// <summary>
    /// Each read re-parses this JSON, and each write replaces the whole string; "[]" means no
    /// stored cards.
    /// </summary>
    [SavedProperty]
    public string MlfcPotionCardsJson { get; set; } = "[]";

    /// <summary>
    /// A '1' at a position marks that CG as unlocked; a string shorter than 40 reads its missing
    /// positions as locked.
    /// </summary>
    [SavedProperty]
    private string CgUnlockedStatesString { get; set; } = "";

    /// <summary>读写接口：通过字符串持久化，对外保持 bool[40]。</summary>
    public bool[] CgUnlockedStates
    {
        get
        {
            // A new array is built on every read, so changing an element of the returned array
            // does not touch the saved state; assign the whole array back instead.
            var result = new bool[TotalCgCount];
            for (int i = 0; i < TotalCgCount; i++)
            {
                result[i] = i < CgUnlockedStatesString.Length && CgUnlockedStatesString[i] == '1';
            }
            return result;
        }
        set
        {
            // Null locks every CG; otherwise the array is cut or padded to 40, e.g.
            // {true,false,true} becomes "101" followed by 37 zeros.
            if (value == null)
                CgUnlockedStatesString = new string('0', TotalCgCount);
            else
            {
                var chars = new char[TotalCgCount];
                for (int i = 0; i < TotalCgCount; i++)
                    chars[i] = i < value.Length && value[i] ? '1' : '0';
                CgUnlockedStatesString = new string(chars);
            }
        }
    }
    
    /// <summary>检查指定CG是否已解锁</summary>
    public bool IsCgUnlocked(int index)
    {
        // An out-of-range index reports locked instead of throwing.
        if (index < 0 || index >= TotalCgCount) return false;
        return index < CgUnlockedStatesString.Length && CgUnlockedStatesString[index] == '1';
    }
    
    /// <summary>解锁所有CG（直接字符串赋值）</summary>
    public void UnlockAllCgs()
    {
        if (CgUnlockedStatesString.Length < TotalCgCount)
            CgUnlockedStatesString = CgUnlockedStatesString.PadRight(TotalCgCount, '0');
        // The result is forty '1' characters, whatever the string held before.
        CgUnlockedStatesString = new string('1', TotalCgCount);
    }

    /// <summary>解锁单个CG（缺位自动补零，兼容旧档）</summary>
    public void UnlockCg(int index)
    {
        if (index < 0 || index >= TotalCgCount) return;
        // Padding first keeps the index written below inside the string.
        if (CgUnlockedStatesString.Length < TotalCgCount)
            CgUnlockedStatesString = CgUnlockedStatesString.PadRight(TotalCgCount, '0');
        if (CgUnlockedStatesString[index] == '1') return; // 已解锁，不再重赋值
        // Strings are immutable, so the string is copied into a char array, one position is set,
        // and a new string is built from it.
        var chars = CgUnlockedStatesString.ToCharArray();
        chars[index] = '1';
        CgUnlockedStatesString = new string(chars);

        // 仅为本地玩家弹 Toast 通知
        if (LocalContext.IsMe(Owner))
        {
            // A toast only appears for a bit that was newly set, because an already-unlocked index
            // returned earlier.
            string message = new LocString("gameplay_ui", "cg_gallery.new_cg_unlocked").GetFormattedText();
            RitsuToastService.Show(new RitsuToastRequest(message, null, null, RitsuToastLevel.Info, 5.0));
        }
    }

    public override bool ShowCounter => true;

    public override int DisplayAmount => EVREVEL_StoredMlnl1;
    /// <summary>
    /// Raised from AfterRoomEntered so the UI re-reads GetRelicExtraIconAmountLabelSpecs and shows
    /// the new RoomsEntered value.
    /// </summary>
    public event Action? RelicExtraIconAmountLabelsInvalidated;

    /// <summary>
    /// Returns a single bottom-left rich-text label showing RoomsEntered in red.
    /// </summary>
    public IReadOnlyList<ExtraIconAmountLabelSpec> GetRelicExtraIconAmountLabelSpecs()
    {
        return
        [
            ExtraIconAmountLabelSpec.RichText(
                ExtraIconAmountLabelCorner.BottomLeft,
                $"[color=#ff4444]{RoomsEntered}[/color]")
        ];
    }

    /// <summary>
    /// Values the relic's description can refer to: one stack each of Mlnl1 and Mlyq.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new PowerVar<Mlnl1>(1m),
        new PowerVar<Mlyq>(1m)
    ];
    public override RelicAssetProfile AssetProfile => new(
        "res://EVREVEL/ui/relics/mlyw.png",
        "res://EVREVEL/ui/relics/mlyw.png",
        "res://EVREVEL/ui/relics/mlyw.png");
    private void PlayRandomHurtSound()
    {
        // A new unseeded Random is used here, so the sound choice does not draw from or depend on
        // the run's RNG.
        var random = new Random();
        var randomIndex = random.Next(HurtSounds.Length);
        var soundStream = GD.Load<AudioStreamWav>(HurtSounds[randomIndex]);
        
        if (soundStream != null)
        {
            var audioPlayer = new AudioStreamPlayer
            {
                Stream = soundStream,
            };
            
            // The audio player frees itself once its sound ends. If there is no combat room it is never
            // added to the tree, so Finished may never fire.
            audioPlayer.Finished += () => audioPlayer.QueueFree();
            
            // Add to the current room instead of this node's parent
            NCombatRoom.Instance?.AddChildSafely(audioPlayer);
            audioPlayer.Play();
        }
    }
    public int ModifyMaxHandSize(Player? player, int currentMaxHandSize)
    {
        // Only the owner's limit changes; e.g. a limit of 10 becomes 11 for the owner and stays 10
        // for anyone else.
        if (player != Owner) return currentMaxHandSize;
        return currentMaxHandSize + 1;
    }

    public void UpdateMlnl1Counter(int newAmount)
    {
        // Directly update the _evrevelStoredMlnl1 field to trigger DisplayAmount recalculation
        EVREVEL_StoredMlnl1 = newAmount;
    }

    public void AddCurrentMana(int amount)
    {
        // The sum is capped by the setter: stored 8, cap 10, adding 5 gives 10.
        StoredCurrentMana = _storedCurrentMana + amount;
    }

    public void AddMaxMana(int amount)
    {
        // Raising the cap does not add current mana; it only lets later gains and AfterCombatEnd
        // store more.
        MaxMana += amount;
    }

    public void SetMaxMana(int value)
    {
        MaxMana = value;
    }

    public void SetStoredCurrentMana(int value)
    {
        StoredCurrentMana = value;
    }

    /// <summary>
    /// Reads, changes and rewrites the whole JSON list; an existing entry for the slot is updated
    /// in place, so Store keeps at most one entry per slot.
    /// </summary>
    public void StoreMlfcPotionCard(int slotIndex, SerializableCard card, int baseReplayCount)
    {
        var entries = LoadMlfcPotionCardEntries();
        var existing = entries.FirstOrDefault(entry => entry.SlotIndex == slotIndex);
        if (existing != null)
        {
            existing.Card = card;
            existing.BaseReplayCount = baseReplayCount;
        }
        else
        {
            entries.Add(new MlfcPotionCardSaveEntry
            {
                SlotIndex = slotIndex,
                Card = card,
                BaseReplayCount = baseReplayCount
            });
        }

        SaveMlfcPotionCardEntries(entries);
    }

    public SerializableCard? GetMlfcPotionCard(int slotIndex)
    {
        var entries = LoadMlfcPotionCardEntries();
        // Null when the slot has no entry or its entry holds no card.
        return entries.FirstOrDefault(entry => entry.SlotIndex == slotIndex)?.Card;
    }

    public int GetMlfcPotionCardBaseReplayCount(int slotIndex)
    {
        var entries = LoadMlfcPotionCardEntries();
        // A slot with no entry reports 0 replays.
        return entries.FirstOrDefault(entry => entry.SlotIndex == slotIndex)?.BaseReplayCount ?? 0;
    }

    public void ClearMlfcPotionCard(int slotIndex)
    {
        var entries = LoadMlfcPotionCardEntries();
        var removedCount = entries.RemoveAll(entry => entry.SlotIndex == slotIndex);
        // When no entry matched, the JSON string is left exactly as it was.
        if (removedCount <= 0)
            return;

        SaveMlfcPotionCardEntries(entries);
    }

    private List<MlfcPotionCardSaveEntry> LoadMlfcPotionCardEntries()
    {
        // An empty or whitespace string is treated as an empty list.
        if (string.IsNullOrWhiteSpace(MlfcPotionCardsJson))
            return new List<MlfcPotionCardSaveEntry>();

        // Unparseable JSON gives an empty list instead of an exception; a later Store then writes
        // a list holding only its new entry, replacing the unreadable text.
        try
        {
            return JsonSerializer.Deserialize<List<MlfcPotionCardSaveEntry>>(MlfcPotionCardsJson, MlfcPotionCardJsonOptions)
                   ?? new List<MlfcPotionCardSaveEntry>();
        }
        catch
        {
            return new List<MlfcPotionCardSaveEntry>();
        }
    }

    private void SaveMlfcPotionCardEntries(List<MlfcPotionCardSaveEntry> entries)
    {
        MlfcPotionCardsJson = JsonSerializer.Serialize(entries, MlfcPotionCardJsonOptions);
    }

    private void NotifyManaChanged()
    {
        // Without an owner there are no companion relics to update, so it returns early.
        if (Owner == null)
            return;

        // The stored value, not the live combat amount, is what the four companion relics are
        // given.
        var currentMana = StoredCurrentMana;

        // 通知能量图标显示当前值
        var mfsnfz = Owner.GetRelic<Mfsnfz>();
        if (mfsnfz != null)
        {
            mfsnfz.UpdateDisplayFromPower(currentMana);
        }

        var mfsnfzfy = Owner.GetRelic<Mfsnfzfy>();
        if (mfsnfzfy != null)
        {
            mfsnfzfy.UpdateDisplayFromPower(currentMana);
        }

        // 通知牌堆能量图标显示当前值
        var mfsnfzsj = Owner.GetRelic<Mfsnfzsj>();
        if (mfsnfzsj != null)
        {
            mfsnfzsj.UpdateDisplayFromPower(currentMana);
        }

        var mfsnfzsjfy = Owner.GetRelic<Mfsnfzsjfy>();
        if (mfsnfzsjfy != null)
        {
            mfsnfzsjfy.UpdateDisplayFromPower(currentMana);
        }
    }

    public decimal ModifyMaxSecondaryResource(SecondaryResourceMaxContext context, decimal amount)
    {
        // Only the mana resource is affected; e.g. an incoming maximum of 5 with MaxMana 12
        // becomes 12, while an incoming 15 is kept.
        if (context.Definition.Id != ManaConstants.FullId) return amount;
        if (Owner?.Creature == null) return amount;
        if (amount > MaxMana) return amount;  // 若上限已被外部抬高则不动它
        return MaxMana;
    }

    public async Task AfterSecondaryResourceChanged(SecondaryResourceChangeContext context)
    {
        if (context.Definition.Id != ManaConstants.FullId) return;
        if (context.Player != Owner) return;

        // Tracked for every change, so AfterCombatEnd sees the last amount reached in the fight.
        _combatMana = context.NewAmount;

        // Mlml is applied once, the first time mana rises above 0 while the owner lacks it; the
        // HasPower check stops repeat applications.
        if (context.NewAmount > 0 && Owner?.Creature != null && !Owner.Creature.HasPower<Mlml>())
        {
            await PowerCmd.Apply<Mlml>(
                new ThrowingPlayerChoiceContext(),
                Owner.Creature, decimal.One, Owner.Creature, null);
        }
    }

    /// <summary>
    /// While the owner has Mlhddlpower, mana gains are refused unless the source is a Mlhddl card;
    /// other resources and creature-less owners are always allowed.
    /// </summary>
    public bool ShouldGainSecondaryResource(SecondaryResourceContext context, decimal amount)
    {
        if (context.Definition.Id != ManaConstants.FullId) return true;
        if (Owner?.Creature == null) return true;
        if (!Owner.Creature.HasPower<Mlhddlpower>()) return true;
        if (context.Source is CardModel card && card is Mlhddl) return true;
        return false;
    }

    public override async Task AfterDamageReceived(PlayerChoiceContext choiceContext, Creature target, DamageResult result, ValueProp props, Creature? dealer, CardModel? cardSource)
    {
        if (target != Owner.Creature) return;
        // Fully blocked hits play no sound and trigger no animation.
        if (result.UnblockedDamage <= 0) return;

        PlayRandomHurtSound();

        if (Owner?.Creature != null) EvrevelCharacter.RefreshIdle(Owner.Creature);
        var state = Owner?.Creature != null ? EvrevelCharacter.GetState(Owner.Creature) : null;
        var isNude = state?.IsNude ?? false;

        // A big hit is more unblocked damage than 20% of max HP: with 80 max HP, 17 damage gives
        // 0.2125 and counts, 16 gives exactly 0.2 and does not. The MaxHp check avoids dividing by
        // zero, and a nude state never counts as big.
        bool bigHit = !isNude && target.MaxHp > 0 && (float)result.UnblockedDamage / target.MaxHp > 0.2f;

        if (Owner?.Creature == null) return;

        // Big hits play "hurt" and then queue "yunxuan"; smaller ones use the standard hurt
        // trigger.
        if (bigHit)
        {
            EvrevelCharacter.TriggerAnim(Owner.Creature, "hurt", false);
            EvrevelCharacter.QueueAnim(Owner.Creature, "yunxuan", true);
        }
        else
        {
            EvrevelCharacter.TriggerHurt(Owner.Creature);
        }

        await Task.CompletedTask;
    }

    public override async Task AfterCombatEnd(CombatRoom room)
    {
        if (Owner?.Creature == null) return;

        // The Mlnl1 amount at the end of combat becomes the saved count, so the next combat room
        // reapplies the same number of stacks.
        int currentMlnl1 = Owner.Creature.GetPowerAmount<Mlnl1>();

        EVREVEL_StoredMlnl1 = currentMlnl1;
        StoredCurrentMana = Math.Min(_combatMana, MaxMana);
        _combatMana = 0;
        
        // Monster, elite and boss fights raise the mana cap by 1, 2 and 3; any other room type
        // leaves it alone.
        int increaseAmount = room.RoomType switch
        {
            RoomType.Monster => 1,
            RoomType.Elite => 2,
            RoomType.Boss => 3,
            _ => 0
        };

        if (increaseAmount > 0)
            AddMaxMana(increaseAmount);
    }

    public override async Task AfterRoomEntered(AbstractRoom room)
    {
        // The setting is checked on every room entry until it is first seen enabled, then the flag
        // stops further checks.
        if (!_cgAllUnlocked && Scripts.Settings.EliteSettingsService.IsUnlockAllCgEnabled)
        {
            _cgAllUnlocked = true;
            UnlockAllCgs();
        }

        // Runs on every room, combat or not, so the companion displays show the stored mana
        // everywhere.
        NotifyManaChanged();

        if (Owner != null)
        {
            RoomsEntered++;
            // After ten rooms the counter returns to 0 and the stored Mlnl1 count goes up by one.
            if (RoomsEntered >= 10)
            {
                RoomsEntered = 0;
                EVREVEL_StoredMlnl1++;
            }

            // Both labels are refreshed because the corner label shows RoomsEntered and the main
            // counter shows EVREVEL_StoredMlnl1.
            RelicExtraIconAmountLabelsInvalidated?.Invoke();
            InvokeDisplayAmountChanged();
        }

        if (room is CombatRoom)
        {
            var owner = Owner;
            if (owner?.Creature == null) return;

            EvrevelCharacter.RefreshIdle(owner.Creature);

            var choiceContext = new ThrowingPlayerChoiceContext();

            // Stored mana is restored only when above 0; at 0 the resource keeps whatever value
            // the game gave it.
            if (StoredCurrentMana > 0)
                await SecondaryResourceCmd.Set(owner, ManaConstants.FullId, StoredCurrentMana);

            if (EVREVEL_StoredMlnl1 > 0)
            {
                await PowerCmd.Apply<Mlnl1>(
                    choiceContext,
                    owner.Creature, EVREVEL_StoredMlnl1, owner.Creature, null);
            }

            // If the owner still has no Mlnl1 after the restore step, one stack is applied so
            // every combat starts with at least one.
            int currentMlnl1 = owner.Creature.GetPowerAmount<Mlnl1>();
            if (currentMlnl1 == 0)
            {
                await PowerCmd.Apply<Mlnl1>(
                    choiceContext,
                    owner.Creature, decimal.One, owner.Creature, null);
            }

            // Mlyq is applied at one stack on every combat room entry, regardless of the counters.
            await PowerCmd.Apply<Mlyq>(
                choiceContext,
                owner.Creature, decimal.One, owner.Creature, null);
        }
    }

    public override async Task AfterPlayerTurnStart(PlayerChoiceContext choiceContext, Player player)
    {
        if (player != Owner) return;
        var creature = Owner?.Creature;
        if (creature == null || creature.IsDead) return;
        
        // 守卫：若不在真实战斗状态中触发（如预览），则跳过
        // creature.CombatState 为 null 说明不在真实战斗状态
        if (creature.CombatState == null || !creature.CombatState.IsLiveCombat()) return;

        // At each of the owner's turn starts in live combat, one Mlywcs is added to the top of the
        // hand.
        await CardPileCmd.AddToCombatAndPreview<Mlywcs>(
            [creature],
            PileType.Hand,
            1,
            Owner,
            CardPilePosition.Top
        );
    }

    public override async Task AfterCardDrawn(
        PlayerChoiceContext choiceContext,
        CardModel card,
        bool fromHandDraw)
    {
        if (card.Owner != Owner) return;
        // While nude, no draw reaction plays.
        if (Owner?.Creature != null && EvrevelCharacter.GetState(Owner.Creature).IsNude) return;

        if (card is Dazed && Owner?.Creature != null)
            EvrevelCharacter.TriggerAnim(Owner.Creature, "yunxuan", true);

        await Task.CompletedTask;
    }

    public override async Task AfterCardPlayed(
        PlayerChoiceContext context,
        CardPlay cardPlay)
    {
        if (cardPlay.Card.Owner != Owner) return;

        // A card missing canonical keywords is treated as not Cspy.
        bool isCspyCard = cardPlay.Card.CanonicalKeywords != null &&
                          cardPlay.Card.CanonicalKeywords.Contains(MyKeywords.Cspy);

        if (isCspyCard)
        {
            var rng = Owner.RunState.Rng.Shuffle;
            // The roll uses the run's Shuffle RNG, so it follows the run seed, and each roll
            // consumes a value from that stream. About 30% of the owner's Cspy plays exhaust the
            // card.
            bool shouldExhaust = rng.NextDouble() < 0.3;

            if (shouldExhaust)
            {
                var purpleColor = new Color("aa44ff");
                var smokyVignette = NSmokyVignetteVfx.Create(purpleColor, purpleColor);
                if (smokyVignette != null)
                {
                    NRun.Instance?.GlobalUi.AddChildSafely(smokyVignette);
                }

                await CardCmd.Exhaust(context, cardPlay.Card, false);
            }
        }
    }

    public override async Task AfterDeath(
        PlayerChoiceContext choiceContext,
        Creature target,
        bool wasRemovalPrevented,
        float deathAnimLength)
    {
        // Any monster death maps to a CG index from 0 to 17; the four slime types share index 1,
        // and unlisted monsters unlock nothing.
        if (target.IsMonster)
        {
            switch (target.Monster!)
            {
                case Nibbit: UnlockCg(0); break;
                case LeafSlimeM:
                case LeafSlimeS:
                case TwigSlimeM:
                case TwigSlimeS: UnlockCg(1); break;
                case Seapunk: UnlockCg(2); break;
                case DecimillipedeSegment: UnlockCg(3); break;
                case BygoneEffigy: UnlockCg(4); break;
                case Vantom: UnlockCg(5); break;
                case Wriggler: UnlockCg(6); break;
                case LivingFog: UnlockCg(7); break;
                case DampCultist: UnlockCg(8); break;
                case CorpseSlug: UnlockCg(9); break;
                case Ovicopter: UnlockCg(10); break;
                case KnowledgeDemon: UnlockCg(11); break;
                case SneakyGremlin: UnlockCg(12); break;
                case Inklet: UnlockCg(13); break;
                case SpinyToad: UnlockCg(14); break;
                case Flyconid: UnlockCg(15); break;
                case FossilStalker: UnlockCg(16); break;
                case PhantasmalGardener: UnlockCg(17); break;
            }
        }

        await Task.CompletedTask;
    }

    public override bool ShouldTakeExtraTurn(Player player)
    {
        // Only the owner can be granted an extra turn; every other player gets false.
        if (player == Owner && player.Creature != null)
        {
            int currentStacks = player.Creature.GetPowerAmount<Mlewhh>();
            // Two or more stacks give an extra turn, and AfterTakingExtraTurn spends one. A single
            // stack is removed at side turn end in BeforeSideTurnEnd without giving a turn.
            if (currentStacks >= 2)
            {
                return true;
            }
        }
        return false;
    }

    public override async Task BeforeSideTurnEnd(PlayerChoiceContext choiceContext, CombatSide side, IEnumerable<Creature> participants)
    {
        // side parameter directly tells us which side is ending.
        if (side != Owner.Creature.Side) return;

        // At exactly two or more stacks the extra-turn path handles them instead.
        int currentStacks = Owner.Creature.GetPowerAmount<Mlewhh>();
        if (currentStacks == 1)
        {
            await PowerCmd.Apply<Mlewhh>(choiceContext, Owner.Creature, decimal.MinusOne, Owner.Creature, null);
        }
    }

    public override async Task AfterTakingExtraTurn(Player player)
    {
        if (player != Owner) return;
        // Spends one stack per extra turn: 3 stacks give an extra turn and drop to 2, then another
        // turn and 1, which BeforeSideTurnEnd removes without a turn.
        await PowerCmd.Apply<Mlewhh>(new ThrowingPlayerChoiceContext(), player.Creature, decimal.MinusOne, player.Creature, null);
    }

    public override bool TryModifyRestSiteOptions(Player player, ICollection<RestSiteOption> options)
    {
        // Returns true only when it added an option, which is only ever for the owner.
        if (player != Owner)
            return false;

        options.Add(new Mlhdxx(player));
        return true;
    }
}
