/*
 * A curse token that does nothing when played. At each turn end while it is in hand, it plays a
 * fixed sound and one of seven random sounds, then adds 1 Mlnl1 to its owner. After each combat in
 * which this instance sits in the deck, it counts the combat in the saved CombatsSeen. Once
 * CombatsSeen reaches MaxCombats, it removes itself from the deck. The CombatsSeen setter also
 * keeps the "Combats" dynamic var at the number of combats left.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Rooms;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Relics;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Combat.Tracking.Cards;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mlcsyq2 : ModCardTemplate
{
    private const int energyCost = 1;
    private const CardType type = CardType.Curse;
    private const CardRarity rarity = CardRarity.Token;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = false;

    // Mlnl1 每回合增加量
    private const int Mlnl1Increase = 1;

    public override int MaxUpgradeLevel => 0;
    public override bool CanBeGeneratedInCombat => false;
    public override bool CanBeGeneratedByModifiers => false;

    // 已经历的战斗数
    [MegaCrit.Sts2.Core.Saves.Runs.SavedProperty]
    public int CombatsSeen
    {
        get => _combatsSeen;
        set
        {
            // Writes are refused on an immutable instance, so the counter can only change on a
            // mutable copy.
            AssertMutable();
            _combatsSeen = value;
            // Assigning through the property, including on load of the saved value, refreshes the
            // display: with MaxCombats 1, after one combat it shows 1-1 = 0.
            DynamicVars["Combats"].BaseValue = MaxCombats - CombatsSeen;
        }
    }

    private int _combatsSeen;
    private const int MaxCombats = 1;

    /// <summary>
    /// Marks this card as one whose turn-end-in-hand effect runs.
    /// </summary>
    public override bool HasTurnEndInHandEffect => true;

    protected override IEnumerable<DynamicVar> CanonicalVars => [
        new DynamicVar("Combats", MaxCombats)
    ];
    public override IEnumerable<CardKeyword> CanonicalKeywords => [CardKeyword.Exhaust, CardKeyword.Ethereal];

    public override CardAssetProfile AssetProfile => new(
        "res://EVREVEL/ui/cards/mlcsyq2.png",
        portraitBackPath: null,
        framePath: "res://EVREVEL/ui/kakuang/cscfk.png",
        frameMaterialPath: "res://EVREVEL/ui/kakuang/cscfkhf.png",
        bannerPath: "res://EVREVEL/ui/kakuang/cscfkhf.png"
    );

    public Mlcsyq2() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
    {
    }

    private void PlaySound(string soundPath)
    {
        Godot.AudioStream? stream = null;
        if (soundPath.EndsWith(".mp3"))
        {
            stream = GD.Load<AudioStreamMP3>(soundPath);
        }
        else if (soundPath.EndsWith(".wav"))
        {
            stream = GD.Load<AudioStreamWav>(soundPath);
        }

        if (stream != null)
        {
            var player = new AudioStreamPlayer();
            player.Stream = stream;
            player.Finished += () => player.QueueFree();
            NCombatRoom.Instance?.AddChildSafely(player);
            player.Play();
        }
    }

    private static readonly string[] RandomSounds = 
    [
        "res://EVREVEL/sounds/yj1.wav",
        "res://EVREVEL/sounds/yj2.wav",
        "res://EVREVEL/sounds/yj3.wav",
        "res://EVREVEL/sounds/yj4.wav",
        "res://EVREVEL/sounds/yj5.wav",
        "res://EVREVEL/sounds/yj6.wav",
        "res://EVREVEL/sounds/yj7.wav"
    ];

    private void PlayRandomSound()
    {
        // A new unseeded System.Random is used here, not the run's rng, so the pick is not tied to
        // the run seed.
        var rng = new System.Random();
        var index = rng.Next(RandomSounds.Length);
        PlaySound(RandomSounds[index]);
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // Playing the card has no effect beyond its keywords.
        await Task.CompletedTask;
    }

    // 回合结束
    protected override async Task OnTurnEndInHand(PlayerChoiceContext choiceContext)
    {
        // 播放音效
        PlaySound(@"res://EVREVEL/sounds/csdcyx.wav");

        // 播放随机音效
        PlayRandomSound();

        // 每回合 Mlnl1 +1
        await PowerCmd.Apply<Mlnl1>(
            choiceContext,
            this.Owner.Creature,
            Mlnl1Increase,
            this.Owner.Creature,
            this);
    }

    // 战斗结束后计数，达到上限时从牌组移除
    public override async Task AfterCombatEnd(CombatRoom room)
    {
        var pile = Pile;
        // Only this instance counts, and only when it is in the deck pile; a copy held in some
        // other pile adds nothing.
        if (pile?.Type == PileType.Deck)
        {
            CombatsSeen++;
            // With MaxCombats 1 the card is removed at the end of the first combat it is counted
            // in.
            if (CombatsSeen >= MaxCombats && pile.Type == PileType.Deck)
            {
                await CardPileCmd.RemoveFromDeck(this, true);
            }
        }
    }

    protected override void OnUpgrade()
    {
    }
}
