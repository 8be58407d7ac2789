/*
 * A rare 2-cost Skill with the Yqtx keyword. Playing it grants mana equal to its MlxhVar value and
 * applies 2 stacks of Mlyq to the owner. It then sets the cost of every other hand card listing
 * Mltx to 0 for this turn or until played, and finally plays the owner's hurt animation. Upgrading
 * raises the mana from 6 to 8. The upgrade cap is a single field shared by the saved property,
 * MaxUpgradeLevel and SetMaxUpgradeLevel.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MegaCrit.Sts2.addons.mega_text;
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Logging;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Cards;
using MegaCrit.Sts2.Core.Nodes.Cards;
using MegaCrit.Sts2.Core.Nodes.Cards.Holders;
using MegaCrit.Sts2.Core.Saves.Runs;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.DynamicVars;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Powers;
using STS2RitsuLib;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;


namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(Pools.EvrevelCardPool))]
public class Mlbm : ModCardTemplate
{
    private const int energyCost = 2;
    private const CardType type = CardType.Skill;
    private const CardRarity rarity = CardRarity.Rare;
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

    public void SetMaxUpgradeLevel(int value) => _maxUpgradeLevel = value;

    /// <summary>
    /// MlxhVar is read back under the key "EVREVEL-Mlxh"; OnPlay and OnUpgrade both depend on that
    /// key.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars => new[]
    {
        new MlxhVar(6)
    };

    public override IEnumerable<CardKeyword> CanonicalKeywords =>
    [
        MyKeywords.Yqtx
    ];

    public override CardAssetProfile AssetProfile => new(
        PortraitPath: "res://EVREVEL/ui/cards/mlbm.png",
        FramePath: GetFramePathByType());

    /// <summary>
    /// Only Skill has a frame here, and type is that constant, so the throw arm is not reached.
    /// </summary>
    private string GetFramePathByType() =>
    type switch
    {
        CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
        _ => throw new System.ArgumentOutOfRangeException()
    };


    public Mlbm() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
    {
    }


    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // The cast truncates the var's decimal value: 6 before an upgrade and 8 after OnUpgrade.
        int manaGain = (int)DynamicVars["EVREVEL-Mlxh"].BaseValue;
        await ManaConstants.GainMana(Owner, manaGain);
        await PowerCmd.Apply<Mlyq>(choiceContext, Owner.Creature, 2, Owner.Creature, this);
        var handCards = PileType.Hand.GetPile(Owner).Cards;
        // Only keywords listed in each card's CanonicalKeywords are checked, and this card itself
        // is excluded. The matches are copied into a list before any cost is changed.
        var mltxCards = handCards
            .Where(card => card != this && card.CanonicalKeywords != null &&
                           card.CanonicalKeywords.Contains(MyKeywords.Mltx))
            .ToList();

        foreach (var card in mltxCards)
        {
            // Gives the card a temporary cost of 0 that applies this turn or until it is played.
            card.EnergyCost.SetThisTurnOrUntilPlayed(0);
        }

        // The animation is triggered last, after all mana, power and cost changes have been
        // awaited.
        await CreatureCmd.TriggerAnim(Owner.Creature, "hurt", Owner.Character.CastAnimDelay);
    }

    protected override void OnUpgrade()
    {
        DynamicVars["EVREVEL-Mlxh"].UpgradeValueBy(2);
    }
}
