/*
 * Defines a one-energy common self-targeted skill that also carries a secondary cost of 1 under
 * ManaConstants.FullId, which the constructor sets. Playing it triggers the owner's cast
 * animation, plays a one-shot sound, grants Block, applies 1 Cscsfpower to the owner and adds Cszz
 * cards to the discard pile. A computed ManaCost variable gives the base mana cost reduced by the
 * owner's Mlxhtz stacks.
 */
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Saves.Runs;
using MegaCrit.Sts2.Core.ValueProps;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Combat.SecondaryResources;
using STS2RitsuLib.Scaffolding.Content;
using EVREVEL.Scripts.DynamicVars;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;

using System.Threading.Tasks;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Cscsf : ModCardTemplate
{
    private const int energyCost = 1;
    private const CardType type = CardType.Skill;
    private const CardRarity rarity = CardRarity.Common;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = true;

    private const int blockAmount = 11;
    private const int addCount = 2;
    private const int addPowerAmount = 1;
    private const int BaseManaCost = 1;

    /// <summary>
    /// Exposed through SavedMaxUpgradeLevel, so a limit set by SetMaxUpgradeLevel is kept with the
    /// card's saved state.
    /// </summary>
    private int _maxUpgradeLevel = 1;

    [SavedProperty]
    public int SavedMaxUpgradeLevel { get => _maxUpgradeLevel; set => _maxUpgradeLevel = value; }

    public override int MaxUpgradeLevel => _maxUpgradeLevel;

    public void SetMaxUpgradeLevel(int value) => _maxUpgradeLevel = value;

    public override bool GainsBlock => true;

    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        ModCardVars.Computed(
            "ManaCost",
            defaultValue: BaseManaCost,
            dynamicValueCalculator: (card, _) =>
            {
                // Resolves to 1 minus the owner's Mlxhtz stacks, never below 0. With 1 stack or
                // with 3 stacks it is 0. With no owner, no creature or no stacks it stays at 1.
                var owner = card?.Owner?.Creature;
                int mlxhtzAmount = owner?.GetPowerAmount<Mlxhtz>() ?? 0;

                return mlxhtzAmount > 0
                    ? Math.Max(0, BaseManaCost - mlxhtzAmount)
                    : BaseManaCost;
            }),
        new BlockVar(blockAmount, ValueProp.Move),
        new CardsVar(addCount),
        new EdbhVar(2)
    ];

    public override IEnumerable<CardKeyword> CanonicalKeywords =>
    [
        MyKeywords.Cspy,
        MyKeywords.Mltx
    ];

    protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
    [
        HoverTipFactory.FromCard<Cszz>(false),
        HoverTipFactory.FromPower<Cscsfpower>()
    ];

    public override CardAssetProfile AssetProfile => new(
        PortraitPath: "res://EVREVEL/ui/cards/cscsf.png",
        FramePath: GetFramePathByType(),
        OverlayScenePath: "res://EVREVEL/scenes/cards/overlays/cspy.tscn"
    );

    private string GetFramePathByType()
    {
        return type switch
        {
            CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
            CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
            CardType.Power => AssetPaths.Frame_Power,
            _ => "res://EVREVEL/ui/kakuang/attack.png"
        };
    }

    public Cscsf() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
    {
        // Registers the base mana cost of 1 as the card's secondary cost at construction.
        this.SecondaryCosts().Set(
            ManaConstants.FullId,
            BaseManaCost
        );
    }

    /// <summary>
    /// Loads the sound and plays it through a new player attached to the combat room when one
    /// exists. The player frees itself once playback finishes, and a failed load plays nothing.
    /// </summary>
    private void PlayCastSound()
    {
        var stream = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mlfangyu.mp3");
        if (stream != null)
        {
            AudioStreamPlayer player = new AudioStreamPlayer();
            player.Stream = stream;

            player.Finished += () => player.QueueFree();

            NCombatRoom.Instance?.AddChildSafely(player);

            player.Play();
        }
    }

    // 出牌效果
    protected override async Task OnPlay(
        PlayerChoiceContext choiceContext,
        CardPlay cardPlay)
    {
        // The animation is awaited with the character's cast delay before the sound and Block, so
        // those effects follow the cast.
        await CreatureCmd.TriggerAnim(Owner.Creature, "mfpz", Owner.Character.CastAnimDelay);
        PlayCastSound();
        await CreatureCmd.GainBlock(Owner.Creature, DynamicVars.Block, cardPlay, false);
        await PowerCmd.Apply<Cscsfpower>(
            choiceContext,
            Owner.Creature,
            addPowerAmount,
            Owner.Creature,
            this,
            false
        );
        // By default two Cszz cards go into the discard pile at random positions, with a preview;
        // OnUpgrade leaves this count unchanged.
        int count = (int)DynamicVars.Cards.BaseValue;
        await CardPileCmd.AddToCombatAndPreview<Cszz>(
            [Owner.Creature],
            PileType.Discard,
            count,
            Owner,
            CardPilePosition.Random
        );

    }

    protected override void OnUpgrade()
    {
        // Only Block grows on upgrade: 11 becomes 17.
        DynamicVars.Block.UpgradeValueBy(6);
    }
}
