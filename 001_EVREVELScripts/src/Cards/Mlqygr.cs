/*
 * Defines a three-energy Skill that, when played, gives its owner 99 Mlxhtz and auto-plays random
 * Attack cards from the discard pile that carry the Mltx keyword and lack Retain. It plays up to a
 * set number of them and then applies -99 Mlxhtz. That number lives in the Cards dynamic value,
 * which starts at 3; upgrading raises it by one and lowers the energy cost. Like Mlpz, the card
 * shows a ManaCost reduced by Mlxhtz stacks and charges its base mana through the secondary-cost
 * system. Its registration carries an epoch requirement, EVREVELEliteEpoch.
 */
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Saves.Runs;
using STS2RitsuLib;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Combat.SecondaryResources;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.HoverTips;
using STS2RitsuLib;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using Godot;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Nodes.Cards.Holders;
using STS2RitsuLib;
using STS2RitsuLib.Interop.AutoRegistration;
using Godot;
using STS2RitsuLib.Scaffolding.Content;
using STS2RitsuLib.Scaffolding.Visuals;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.Extensions;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Characters;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.Powers;
using System;
using System.Collections.Generic;
using System.Linq;
using EVREVEL.Scripts.Timeline;
using STS2RitsuLib;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using STS2RitsuLib.Utils;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using STS2RitsuLib;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
[RequireEpoch(typeof(EVREVELEliteEpoch))]
public class Mlqygr : ModCardTemplate
{
    private const int energyCost = 3;
    private const CardType type = CardType.Skill;
    private const CardRarity rarity = CardRarity.Uncommon;
    private const TargetType targetType = TargetType.RandomEnemy;
    private const bool shouldShowInCardLibrary = true;

    private const int BaseManaCost = 5;
    
    /// <summary>
    /// Mlxhtz stacks held only while the chosen cards auto-play. Under the computed ManaCost
    /// formula below, 5-99 clamps to 0.
    /// </summary>
    private const int TempMlxhtzAmount = 99;

    /// <summary>
    /// Saves the upgrade cap with the run; reads and writes the same field as MaxUpgradeLevel and
    /// SetMaxUpgradeLevel.
    /// </summary>
    [SavedProperty]
    public int SavedMaxUpgradeLevel { get => _maxUpgradeLevel; set => _maxUpgradeLevel = value; }

    public override int MaxUpgradeLevel => _maxUpgradeLevel;

    public void SetMaxUpgradeLevel(int value)
    {
        _maxUpgradeLevel = value;
    }

    private int _maxUpgradeLevel = 1;

    /// <summary>
    /// Seeds the Cards dynamic value; OnUpgrade increments it and writes it back so GetCardsToPlay
    /// sees the new count.
    /// </summary>
    private int _cardsToPlay = 3;

    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new CardsVar(_cardsToPlay),
        ModCardVars.Computed("ManaCost",
            BaseManaCost,
            (card, target) =>
            {
                var owner = card?.Owner?.Creature;
                int mlxhtzAmount = owner?.GetPowerAmount<Mlxhtz>() ?? 0;
                // Same reduction as Mlpz: 2 stacks show 5-2=3 mana, and any amount of 5 or more
                // shows 0.
                return mlxhtzAmount > 0 ? Math.Max(0, BaseManaCost - mlxhtzAmount) : BaseManaCost;
            })
    ];

    public override IEnumerable<CardKeyword> CanonicalKeywords => [MyKeywords.Mltx];

    private int GetCardsToPlay()
    {
        // Reads the dynamic value rather than _cardsToPlay, so the count follows whatever
        // DynamicVars.Cards holds; the decimal is truncated to int.
        return (int)DynamicVars.Cards.BaseValue;
    }

    public override CardAssetProfile AssetProfile => new(
        PortraitPath: "res://EVREVEL/ui/cards/mlqygr.png",
        PortraitTextureAtlasAssetName: null,
        FramePath: GetFramePathByType()
    );

    private string GetFramePathByType()
    {
        var cardType = CardType.Skill;
        return cardType switch
        {
            CardType.Attack => "",
            _ => "res://EVREVEL/ui/kakuang/skill.png",
        };
    }

    public Mlqygr() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
    {
        this.SecondaryCosts().Set(ManaConstants.FullId, BaseManaCost);
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        await CreatureCmd.TriggerAnim(Owner.Creature, "jsbuff", Owner.Character.CastAnimDelay);

        // Applied before the attack cards are chosen and played, so they resolve while the owner
        // holds the extra stacks.
        await PowerCmd.Apply<Mlxhtz>(
            choiceContext,
            Owner.Creature,
            TempMlxhtzAmount, 
            Owner.Creature,
            this);

        var discardPile = PileType.Discard.GetPile(Owner);
        int cardsToPlay = GetCardsToPlay();
        // Filters the discard pile and copies the matches with ToList before any card is played.
        // It then shuffles them with the run's Shuffle RNG and takes at most cardsToPlay; with
        // fewer matches, all of them are played.
        var attackCards = discardPile.Cards
            .Where(c => c.Type == CardType.Attack
                        && !c.Keywords.Contains(CardKeyword.Retain)
                        && c.CanonicalKeywords != null
                        && c.CanonicalKeywords.Contains(MyKeywords.Mltx))
            .ToList()
            .StableShuffle(Owner.RunState.Rng.Shuffle)
            .Take(cardsToPlay);

        if (CombatState == null) return;

        foreach (var card in attackCards)
        {
            // Stops early once combat is over or ending, for example after an earlier auto-play
            // ends the fight; any remaining picks are skipped.
            if (CombatManager.Instance.IsOverOrEnding)
            {
                break;
            }

            // This card's own target is not used. Single-target attacks get a random hittable
            // enemy from the combat-targets RNG, and other target types are played with a null
            // target.
            if (card.TargetType == TargetType.AnyEnemy)
            {
                var target = Owner.RunState.Rng.CombatTargets.NextItem(CombatState.HittableEnemies);
                await CardCmd.AutoPlay(choiceContext, card, target, AutoPlayType.Default);
            }
            else
            {
                await CardCmd.AutoPlay(choiceContext, card, null, AutoPlayType.Default);
            }
        }

        // The negative amount takes back the 99 stacks granted above, after the loop finishes or
        // breaks.
        await PowerCmd.Apply<Mlxhtz>(
            choiceContext,
            Owner.Creature,
            -TempMlxhtzAmount,
            Owner.Creature,
            this);
    }

    protected override void OnUpgrade()
    {
        // Each upgrade adds one card to play (3 to 4 on the first) and pushes the new count into
        // the dynamic value shown on the card and read by GetCardsToPlay.
        _cardsToPlay = _cardsToPlay + 1; 
        DynamicVars.Cards.BaseValue = (decimal)_cardsToPlay;

        // The energy cost drops by one per upgrade while it is above zero, from 3 to 2 on the
        // first.
        if (base.EnergyCost.Canonical > 0)
        {
            base.EnergyCost.UpgradeBy(-1);
        }
    }
}
