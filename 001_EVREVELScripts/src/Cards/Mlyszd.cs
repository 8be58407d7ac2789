/*
 * Defines a 3-energy Skill card played on its owner. It gathers every card with the Mlcf keyword
 * from the hand, draw pile and discard pile, exhausts them all, applies 3 Mlyq to the owner, and
 * then procures Mlmy potions based on how many cards were exhausted. One potion is procured, or
 * two if the card is upgraded, and the count doubles when more than DoubleThreshold cards were
 * exhausted. None are procured when zero cards were exhausted. The computed "PotionCount" var
 * repeats the same search and formula so the card text can show the number in advance, and it
 * reports 0 outside a live combat. Before the effect resolves, the play triggers an animation, a
 * sound and a gold impact effect. The upgrade cap is saved with the run in the same way as on the
 * other event cards.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Potions;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Saves.Runs;
using EVREVEL.Scripts.DynamicVars;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Potions;
using EVREVEL.Scripts.Timeline;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
[RequireEpoch(typeof(EVREVELBossEpoch))]
public class Mlyszd : ModCardTemplate
{
    private const int energyCost = 3;
    private const CardType type = CardType.Skill;
    private const CardRarity rarity = CardRarity.Event;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = true;

    private int _maxUpgradeLevel = 1;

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

    /// <summary>
    /// Applied as Mlyq on every play, whether or not any Mlcf cards were found; YqxhVar also
    /// exposes this value to the card text.
    /// </summary>
    private const int CurseGain = 3;

    /// <summary>
    /// Both reward paths double the potions when more Mlcf cards than this are found.
    /// </summary>
    private const int DoubleThreshold = 5;

    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new DynamicVar("EVREVEL-MLYSZD-MANA-REWARD", 0m).WithSharedTooltip("EVREVEL-MLYSZD-EXTRA", "static_hover_tips"),
        new YqxhVar(CurseGain),
        ModCardVars.Computed(
            "PotionCount",
            minimumValue: 0m,
            calculator: (card, _) =>
            {
                // Returns 0 when there is no combat state or the combat is not live, such as when
                // the card is viewed in the library.
                if (card?.CombatState is not { } state || !state.IsLiveCombat())
                    return 0m;

                if (card.Owner is not { } owner)
                    return 0m;

                var hand = owner.GetPile(PileType.Hand).Cards;
                var draw = owner.GetPile(PileType.Draw).Cards;
                var discard = owner.GetPile(PileType.Discard).Cards;

                var total = 0;
                // Only the hand, draw pile and discard pile are searched. The hand count skips the
                // card itself, using the same card != this filter as OnPlay.
                total += hand.Count(c => c != card && c.CanonicalKeywords != null && c.CanonicalKeywords.Contains(MyKeywords.Mlcf));
                total += draw.Count(c => c.CanonicalKeywords != null && c.CanonicalKeywords.Contains(MyKeywords.Mlcf));
                total += discard.Count(c => c.CanonicalKeywords != null && c.CanonicalKeywords.Contains(MyKeywords.Mlcf));

                if (total == 0)
                    return 0m;

                var potionCount = card.IsUpgraded ? 2 : 1;

                if (total > DoubleThreshold)
                {
                    return potionCount * 2;
                }

                return potionCount;
            }
        )
    ];

    protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
    [
        HoverTipFactory.FromPotion<Mlmy>()
    ];

    public override IEnumerable<CardKeyword> CanonicalKeywords =>
    [
        MyKeywords.Yqtx
    ];

    protected override bool IsPlayable => base.IsPlayable;

    public Mlyszd() : base(
        canonicalEnergyCost: energyCost,
        type: type,
        rarity: rarity,
        target: targetType,
        showInCardLibrary: shouldShowInCardLibrary)
    {
    }

    public override CardAssetProfile AssetProfile => new CardAssetProfile(
        PortraitPath: "res://EVREVEL/ui/cards/mlyszd.png",
        FramePath: GetFramePathByType()
    );

    private string GetFramePathByType()
    {
        const CardType c = CardType.Skill;
        return c switch
        {
            CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
            CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
            CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
            _ => "res://EVREVEL/ui/kakuang/skill.png",
        };
    }

    /// <summary>
    /// Chooses the loader from the file extension, so a path ending in anything other than .mp3 or
    /// .wav plays nothing. The player frees itself when playback finishes.
    /// </summary>
    private void PlaySound(string soundPath)
    {
        AudioStream? audioStream = null;
        if (soundPath.EndsWith(".mp3"))
        {
            audioStream = GD.Load<AudioStreamMP3>(soundPath);
        }
        else if (soundPath.EndsWith(".wav"))
        {
            audioStream = GD.Load<AudioStreamWav>(soundPath);
        }

        if (audioStream != null)
        {
            var player = new AudioStreamPlayer();
            player.Stream = audioStream;
            player.Finished += () => player.QueueFree();
            NCombatRoom.Instance?.AddChildSafely(player);
            player.Play();
        }
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        await CreatureCmd.TriggerAnim(Owner.Creature, "yqact", Owner.Character.CastAnimDelay);
        
        PlaySound("res://EVREVEL/sounds/csdcyx.wav");

        // The visual effect is spawned only when the combat room and the owner's creature node
        // both exist, and the play continues either way.
        var creatureNode = NCombatRoom.Instance?.GetCreatureNode(Owner.Creature);
        if (creatureNode != null)
        {
            var vfx = NGaseousImpactVfx.Create(creatureNode.VfxSpawnPosition, new Color("FFD700"));
            NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(vfx);
        }

        var handCards = Owner.GetPile(PileType.Hand).Cards;
        var drawCards = Owner.GetPile(PileType.Draw).Cards;
        var discardCards = Owner.GetPile(PileType.Discard).Cards;

        // Matching cards are copied into a separate list first, so exhausting them, which moves
        // cards out of their piles, does not change the sequences still being read.
        var cardsToExhaust = new List<CardModel>();
        cardsToExhaust.AddRange(handCards.Where(card => card != this && card.CanonicalKeywords != null && card.CanonicalKeywords.Contains(MyKeywords.Mlcf)));
        cardsToExhaust.AddRange(drawCards.Where(card => card.CanonicalKeywords != null && card.CanonicalKeywords.Contains(MyKeywords.Mlcf)));
        cardsToExhaust.AddRange(discardCards.Where(card => card.CanonicalKeywords != null && card.CanonicalKeywords.Contains(MyKeywords.Mlcf)));

        // The count is taken before the exhaust loop, so it reflects the cards found even though
        // they leave their piles afterwards.
        var totalCards = cardsToExhaust.Count;

        foreach (var card in cardsToExhaust)
        {
            await CardCmd.Exhaust(choiceContext, card);
        }

        await PowerCmd.Apply<Mlyq>(
            choiceContext,
            Owner.Creature,
            CurseGain,
            Owner.Creature,
            this
        );

        // With no Mlcf cards found, the play ends after applying Mlyq.
        if (totalCards > 0)
        {
            var potionCount = IsUpgraded ? 2 : 1;

            if (totalCards > DoubleThreshold)
            {
                potionCount *= 2;
            }

            for (var i = 0; i < potionCount; i++)
            {
                // TryToProcure is called once per potion, so a doubled upgraded play makes four
                // calls.
                await PotionCmd.TryToProcure<Mlmy>(Owner);
            }
        }
    }

    protected override void OnUpgrade()
    {
    }
}
