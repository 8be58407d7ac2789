/*
 * Defines a zero-energy uncommon Skill that also costs mana. The constructor sets a secondary mana
 * cost of 6, and the ManaCost variable recomputes that figure from the owner's Mlxhtz stacks. On
 * play it runs the owner's cast animation, fires a one-shot sound and a blood impact effect, then
 * grants energy and draws cards using the two counter fields. Upgrading raises both counters along
 * with their matching dynamic vars, and the upgrade limit is a saved field adjustable through
 * SetMaxUpgradeLevel.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.LocalizationOutput;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using Godot;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Combat.SecondaryResources;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using MegaCrit.Sts2.Core.Saves.Runs;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mlczhl : ModCardTemplate
{
    private int _maxUpgradeLevel = 1;
    private int _energyGain = 2;
    private int _drawCount = 2;

    [SavedProperty]
    public int SavedMaxUpgradeLevel
    {
        get => _maxUpgradeLevel;
        set => _maxUpgradeLevel = value;
    }

    public override int MaxUpgradeLevel => _maxUpgradeLevel;
    public void SetMaxUpgradeLevel(int value) => _maxUpgradeLevel = value;

    protected override IEnumerable<DynamicVar> CanonicalVars =>
        [
            ModCardVars.Computed(
                "ManaCost",
                BaseManaCost,
                static (card, _) =>
                {
                    var mlxhtzAmount = card?.Owner?.Creature?.GetPowerAmount<Mlxhtz>() ?? 0;
                    // Each Mlxhtz stack lowers the cost by one, floored at zero. With 2 stacks the
                    // cost is 6 - 2 = 4, and with 9 stacks it is 0. A missing owner or creature
                    // counts as 0 stacks and gives the base 6.
                    return mlxhtzAmount <= 0 ? BaseManaCost : Math.Max(0, BaseManaCost - mlxhtzAmount);
                }),
            new EnergyVar(_energyGain),
            new CardsVar(_drawCount)
        ];

    public override IEnumerable<CardKeyword> CanonicalKeywords =>
        [
             MyKeywords.Mltx
        ];

    public override CardAssetProfile AssetProfile => new(
        PortraitPath: "res://EVREVEL/ui/cards/mlczhl.png",
        FramePath: this.GetFramePathByType());
    private string GetFramePathByType() => type switch
    {
        CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
        CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
        CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
        _ => "res://EVREVEL/ui/kakuang/common.png"
    };

    public Mlczhl() : base(
        energyCost,
        type,
        rarity,
        targetType,
        shouldShowInCardLibrary)
    {
        // Sets the base figure of 6 against the mana resource id. The Computed ManaCost var above
        // is what reflects the Mlxhtz reduction.
        this.SecondaryCosts().Set(ManaConstants.FullId, BaseManaCost);
    }

    private const int energyCost = 0;
    private const CardType type = CardType.Skill;
    private const CardRarity rarity = CardRarity.Uncommon;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = true;
    private const int BaseManaCost = 6;

    private void PlayCastSound()
    {
        var sfx = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/castyx.mp3");
        // If the audio file fails to load, the cast continues without sound.
        if (sfx == null) return;
        var player = new AudioStreamPlayer();
        player.Stream = sfx;
        // The player node frees itself once playback finishes, so repeated casts do not pile up
        // audio nodes.
        player.Finished += () => player.QueueFree();
        NCombatRoom.Instance?.AddChildSafely(player);
        player.Play();
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        await CreatureCmd.TriggerAnim(Owner.Creature, "cast", Owner.Character.CastAnimDelay);
        PlayCastSound();
        VfxCmd.PlayOnCreatureCenter(Owner.Creature, "vfx/vfx_bloody_impact");
        await PlayerCmd.GainEnergy(_energyGain, Owner);
        await CardPileCmd.Draw(choiceContext, _drawCount, Owner);
    }

    protected override void OnUpgrade()
    {
            // One upgrade turns 2 energy and 2 draws into 3 and 3. The vars are updated alongside
            // so the card text follows OnPlay.
            _energyGain += 1;
            DynamicVars.Energy.BaseValue = _energyGain;
            _drawCount += 1;
            DynamicVars.Cards.BaseValue = _drawCount;

    }
}
