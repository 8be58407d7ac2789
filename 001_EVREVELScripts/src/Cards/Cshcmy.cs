/*
 * A 0-energy common skill that also sets a secondary mana cost of 1 in its constructor. On play it
 * runs a cast animation, a sound and a half-size pink shiv-throw effect on the owner. It then
 * moves up to 3 random hand cards to the top of the draw pile and draws 2 cards, or 3 when
 * upgraded. The ManaCost var shows the base mana minus the owner's Mlxhtz amount, never below 0.
 * The maximum upgrade level is a plain field exposed through a [SavedProperty] accessor.
 */
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Cards;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using EVREVEL.Scripts.DynamicVars;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Pools;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Combat.SecondaryResources;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Saves.Runs;


namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Cshcmy : ModCardTemplate
{
    private const int energyCost = 0;
    private const CardType type = CardType.Skill;
    private const CardRarity rarity = CardRarity.Common;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = true;
    /// <summary>
    /// This is only an upper limit; fewer cards are moved when the hand holds fewer than 3.
    /// </summary>
    private const int recycleCount = 3;
    private const int drawCount = 2;
    private const int BaseManaCost = 1;
    
    // 最大升级次数相关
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

    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        ModCardVars.Computed(
            "ManaCost",
            BaseManaCost,
            (card, _) =>
            {
                // If there is no owner or no Mlxhtz, the value stays 1. Mlxhtz 1 gives 0, and
                // Mlxhtz 3 also gives 0 because Math.Max stops the result at 0.
                var owner = card?.Owner?.Creature;
                var mlxhtzAmount = owner?.GetPowerAmount<Mlxhtz>() ?? 0;
                return mlxhtzAmount > 0 ? Math.Max(0, BaseManaCost - mlxhtzAmount) : BaseManaCost;
            }),
        new IntVar("Recycle", recycleCount),
        new CardsVar(drawCount)
    ];

    public override CardAssetProfile AssetProfile => new(
        portraitPath: "res://EVREVEL/ui/cards/cshcmy.png",
        framePath: GetFramePathByType()
    );
    
    private string GetFramePathByType()
    {
        // The switch uses the constant type, which is Skill, so it always returns the skill frame.
        return type switch
        {
            CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
            CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
            CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
            _ => "res://EVREVEL/ui/kakuang/skill.png"
        };
    }

    public override IEnumerable<CardKeyword> CanonicalKeywords =>
    [
        MyKeywords.Mltx
    ];

    public Cshcmy() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
    {
        // This stores BaseManaCost as the secondary cost. The ManaCost var reads BaseManaCost
        // separately and does not read this value.
        this.SecondaryCosts().Set(ManaConstants.FullId, BaseManaCost);
    }

    private void PlayCastSound()
    {
        var stream = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mledsf.mp3");
        // If the stream cannot be loaded, no sound plays and the card keeps resolving.
        if (stream == null)
        {
            return;
        }

        // Each play makes a new player that frees itself when it finishes. It is added to the
        // scene only when a combat room instance exists.
        var player = new AudioStreamPlayer();
        player.Stream = stream;
        player.Finished += new Action(() => player.QueueFree());
        NCombatRoom.Instance?.AddChildSafely(player);
        player.Play();
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        await CreatureCmd.TriggerAnim(Owner.Creature, "cast", Owner.Character.CastAnimDelay);
        PlayCastSound();

        // The effect is created only if the owner's creature node is found. The owner is both its
        // source and its target.
        var creatureNode = NCombatRoom.Instance?.GetCreatureNode(Owner.Creature);
        if (creatureNode != null)
        {
            var shivThrowVfx = NShivThrowVfx.Create(Owner.Creature, Owner.Creature, new Color("ff69b4"));
            if (shivThrowVfx != null)
            {
                shivThrowVfx.Scale = new Vector2(0.5f, 0.5f);
                NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(shivThrowVfx);
            }
        }

        // 回收手牌
        var handPile = PileType.Hand.GetPile(Owner);
        var shuffleRng = Owner.RunState.Rng.Shuffle;
        // A working copy of the hand: each picked card is removed from it, so no card can be
        // picked twice.
        var handCards = handPile.Cards.ToList();
        // Example: with 2 cards in hand, only 2 cards are moved.
        var actualRecycle = Math.Min((int)DynamicVars["Recycle"].BaseValue, handCards.Count);

        for (int i = 0; i < actualRecycle; i++)
        {
            var cardToRecycle = shuffleRng.NextItem(handCards);
            if (cardToRecycle == null) continue;
            
            handCards.Remove(cardToRecycle);
            // Each card goes on top of the draw pile, so the last card moved is the first one
            // drawn by the Draw call below.
            await CardPileCmd.Add(cardToRecycle, PileType.Draw, CardPilePosition.Top);
        }

        // 无论是否回收手牌，都执行抽牌
        await CardPileCmd.Draw(choiceContext, DynamicVars.Cards.BaseValue, Owner);
    }

    protected override void OnUpgrade()
    {
        // Only the draw count goes up, from 2 to 3. Recycle and the mana cost stay the same.
        DynamicVars.Cards.UpgradeValueBy(1m);
    }
}
