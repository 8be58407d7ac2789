/*
 * A curse token card that costs 3 energy plus mana and, while it sits in its owner's hand, refuses
 * that owner's manual plays of other cards except a few listed types. Playing it, or exhausting
 * it, lowers the Mlnl1 power by up to five stacks but always leaves at least one. If it is still
 * in hand at turn end, it applies Weak, Frail, Vulnerable and 15 unblockable self-damage unless
 * the owner holds the Mlrhj relic. In either case it then adds 10 Mlyq and shuffles three Mljy
 * cards into the draw pile.
 */
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Cards;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.ValueProps;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EVREVEL.Scripts.Pools;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Combat.SecondaryResources;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class ExhaustCurseCard : ModCardTemplate {

    private const int energyCost = 3;
    private const CardType Type = CardType.Curse;
    private const CardRarity Rarity = CardRarity.Token;
    private const TargetType TargetType = MegaCrit.Sts2.Core.Entities.Cards.TargetType.Self;
    private const bool shouldShowInCardLibrary = false;
    /// <summary>
    /// Cap on the Mlnl1 reduction, shared by OnPlay and AfterCardExhausted.
    /// </summary>
    private const int Mlnl1ReduceAmount = 5;
    /// <summary>
    /// Used twice: as the base mana threshold in IsPlayable and as the self-damage amount in
    /// OnTurnEndInHand.
    /// </summary>
    private const int RequiredMana = 15;
    private const int MljyGenerateCount = 3;
    private const int CurseIncrease = 10;
    /// <summary>
    /// With no upgrade levels, OnUpgrade below has nothing to do.
    /// </summary>
    public override int MaxUpgradeLevel => 0;
    public override bool CanBeGeneratedInCombat => false;
    public override bool CanBeGeneratedByModifiers => false;

    public override IEnumerable<CardKeyword> CanonicalKeywords => [
        CardKeyword.Exhaust,
        CardKeyword.Ethereal,
        EVREVEL.Scripts.Keywords.MyKeywords.Mlcf
    ];

    protected override bool ShouldGlowRedInternal => true;

    public override bool HasTurnEndInHandEffect => true;

    protected override IEnumerable<IHoverTip> AdditionalHoverTips => [
        HoverTipFactory.FromPower<WeakPower>(),
        HoverTipFactory.FromPower<FrailPower>(),
        HoverTipFactory.FromPower<VulnerablePower>()
    ];

    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new DynamicVar("EVREVEL-MLCS08-MANA-REWARD", 0m)
            .WithSharedTooltip("EVREVEL-MLCS08-EXTRA", "static_hover_tips")
    ];

    /// <summary>
    /// Positional slots: only the portrait, the two frame textures and the eighth slot are set;
    /// every other slot is null or default.
    /// </summary>
    public override CardAssetProfile AssetProfile => new(
        "res://EVREVEL/ui/cards/mlcs08.png",
        null,
        "res://EVREVEL/ui/kakuang/cscfk.png",
        "res://EVREVEL/ui/kakuang/cscfkhf.png",
        null,
        null,
        null,
        "res://EVREVEL/ui/kakuang/cscfkhf.png",
        null,
        null,
        null,
        null,
        null,
        null,
        null,
        null,
        null,
        null,
        null,
        null,
        null,
        null,
        null,
        null,
        null,
        null,
        default);

    protected override bool IsPlayable
    {
        get
        {
            // The base checks run first, so the mana rule can only make the card less playable,
            // never more.
            if (!base.IsPlayable) return false;

            int mlxhtzAmount = Owner.Creature.GetPowerAmount<EVREVEL.Scripts.Powers.Mlxhtz>();
            // Required mana shrinks by one per Mlxhtz stack and never goes below zero.
            // With 4 stacks the card needs 11 mana; with 20 or more it needs none.
            int requiredMana = Math.Max(0, RequiredMana - mlxhtzAmount);
            var manaBalance = SecondaryResourceCmd.Get(Owner, ManaConstants.FullId);
            // A balance exactly equal to the threshold is enough, e.g. 15 mana with no Mlxhtz.
            return requiredMana <= manaBalance;
        }
    }

    public ExhaustCurseCard() : base(energyCost, Type, Rarity, TargetType, shouldShowInCardLibrary) {
        // Attaches the mana cost as SecondaryResourceCost.X(1), kept separate from the fixed
        // threshold that IsPlayable checks.
        this.SecondaryCosts().Set(ManaConstants.FullId, SecondaryResourceCost.X(1));
    }

    /// <summary>
    /// Only .mp3 and .wav paths load; any other extension makes the call do nothing.
    /// </summary>
    private void PlaySound(string soundPath)
    {
        AudioStream audioStream = null;
        if (soundPath.EndsWith(".mp3")) {
            audioStream = GD.Load<AudioStreamMP3>(soundPath);
        } else if (soundPath.EndsWith(".wav")) {
            audioStream = GD.Load<AudioStreamWav>(soundPath);
        }

        if (audioStream != null) {
            var player = new AudioStreamPlayer();
            player.Stream = audioStream;
            // Each call creates a new player node, which frees itself when playback ends.
            player.Finished += () => player.QueueFree();
            NCombatRoom.Instance?.AddChildSafely(player);
            player.Play();
        }
    }

    private void PlayRandomSound()
    {
        // Picks uniformly among the five clips with a fresh System.Random, separate from the
        // combat's own random source.
        var rng = new Random();
        int index = rng.Next(RandomSounds.Length);
        PlaySound(RandomSounds[index]);
    }

    private static readonly string[] RandomSounds = [
        "res://EVREVEL/sounds/gc01.wav",
        "res://EVREVEL/sounds/gc02.wav",
        "res://EVREVEL/sounds/gc03.wav",
        "res://EVREVEL/sounds/gc04.wav",
        "res://EVREVEL/sounds/gc05.wav",
    ];

    private bool HasMlrhjRelic()
    {
        return Owner.Relics.Any(r => r is EVREVEL.Scripts.Relics.Mlrhj);
    }

    public override async Task OnEnqueuePlayVfx(Creature? target)
    {
        await CreatureCmd.TriggerAnim(Owner.Creature, "attack", Owner.Character.CastAnimDelay);
    }
    public override bool ShouldPlay(CardModel card, AutoPlayType autoPlayType)
    {
        // Cards belonging to another owner are never restricted.
        if (card.Owner != Owner) return true;

        var pile = Pile;
        // The restriction applies only while this card is in the hand pile.
        if (pile == null || pile.Type != PileType.Hand) return true;

        if (card is ExhaustCurseCard) return true;
        if (card is Enthralled) return true;
        if (card is Mlcsyq1) return true;
        if (card is Mljk) return true;
        if (card is Mlfc) return true;
        if (card is Mlyd) return true;
        // Auto-plays are always allowed; any other manual play falls through and is refused.
        if (autoPlayType != AutoPlayType.None) return true;

        return false;
    }

    public override async Task AfterCardExhausted(PlayerChoiceContext choiceContext, CardModel card, bool causedByEthereal)
    {
        // Reacts only to this card's own exhaust; causedByEthereal is ignored, so turn-end
        // Ethereal exhaust counts too.
        if (card == this)
        {
            var currentMlnl1 = Owner.Creature.GetPowerAmount<EVREVEL.Scripts.Powers.Mlnl1>();
            if (currentMlnl1 > 0)
            {
                // Example: with 3 Mlnl1 the reduction is min(5, 2) = 2, leaving 1; with 8 it is 5,
                // leaving 3; with 1 it is 0.
                var reduceAmount = Math.Max(0, Math.Min(Mlnl1ReduceAmount, currentMlnl1 - 1));
                await PowerCmd.Apply<EVREVEL.Scripts.Powers.Mlnl1>(
                    choiceContext,
                    Owner.Creature,
                    -reduceAmount,
                    Owner.Creature,
                    this
                );
            }
        }
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        PlaySound("res://EVREVEL/sounds/castyx.mp3");

        var currentMlnl1 = Owner.Creature.GetPowerAmount<EVREVEL.Scripts.Powers.Mlnl1>();
        if (currentMlnl1 > 0)
        {
            // Same cap and one-stack floor as in AfterCardExhausted.
            var reduceAmount = Math.Max(0, Math.Min(Mlnl1ReduceAmount, currentMlnl1 - 1));
            await PowerCmd.Apply<EVREVEL.Scripts.Powers.Mlnl1>(
                choiceContext,
                Owner.Creature,
                -reduceAmount,
                Owner.Creature,
                this
            );
        }
    }
    protected override async Task OnTurnEndInHand(PlayerChoiceContext choiceContext)
    {
        // The animation is awaited first, so the three sounds below start together after it.
        await CreatureCmd.TriggerAnim(Owner.Creature, "csdebuff", Owner.Character.CastAnimDelay);

        PlaySound("res://EVREVEL/sounds/cs0708.wav");
        PlaySound("res://EVREVEL/sounds/csdcyx.wav");
        PlayRandomSound();

        bool hasRelic = HasMlrhjRelic();

        // The relic skips only the debuffs and the damage; Mlyq and the Mljy cards still follow.
        if (!hasRelic)
        {
            await PowerCmd.Apply<WeakPower>(
                choiceContext,
                Owner.Creature,
                1m,
                Owner.Creature,
                this
            );

            await PowerCmd.Apply<FrailPower>(
                choiceContext,
                Owner.Creature,
                1m,
                Owner.Creature,
                this
            );
            await PowerCmd.Apply<VulnerablePower>(
                choiceContext,
                Owner.Creature,
                1m,
                Owner.Creature,
                this
            );
			// Reuses RequiredMana, so the owner takes 15 damage that ignores block and damage
			// modifiers.
			await CreatureCmd.Damage(
                choiceContext,
                Owner.Creature,
				RequiredMana,
                ValueProp.Unblockable | ValueProp.Unpowered,
                Owner.Creature,
                this,
                null
            );
        }

        // Applied whether or not the relic is held.
        await PowerCmd.Apply<EVREVEL.Scripts.Powers.Mlyq>(
            choiceContext,
            Owner.Creature,
            CurseIncrease,
            Owner.Creature,
            this
        );

        for (int i = 0; i < MljyGenerateCount; i++)
        {
            // If the combat state is gone, the loop returns early, so no further Mljy cards are
            // added and the closing sound is skipped.
            if (CombatState == null) return;

            var mljyCard = CombatState.CreateCard<Mljy>(Owner);
            // Each copy goes to a random position in the draw pile.
            await CardPileCmd.Add(mljyCard, PileType.Draw, CardPilePosition.Random);
        }

        PlaySound("res://EVREVEL/sounds/psjs.wav");
    }

    protected override void OnUpgrade()
    {
    }
}
