/*
 * Defines a one-energy Rare Skill card, registered into EvrevelCardPool, that gives its owner
 * block and then stacks of the Mlszxx power. On play it triggers the "mfpz" animation, plays a
 * sound, and spawns a gaseous impact effect at the owner's creature node when one exists. It then
 * gains block from the Block var and applies Mlszxx, doubling the amount when the owner has no
 * Mlfzjn. It can't be played while any card in hand has the Mlcf keyword. Upgrading adds 2 to both
 * the Mlszxx amount and the block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Godot;
using EVREVEL.Scripts.DynamicVars;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using MegaCrit.Sts2.Core.Animation;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.DevConsole.ConsoleCommands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.Hooks;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Multiplayer.Game;
using MegaCrit.Sts2.Core.Nodes;
using MegaCrit.Sts2.Core.Models.Monsters;
using MegaCrit.Sts2.Core.Nodes.CommonUi;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Debug;
using MegaCrit.Sts2.Core.Nodes.Debug.Multiplayer;
using MegaCrit.Sts2.Core.Nodes.Debug.Missions;
using MegaCrit.Sts2.Core.Nodes.Cards.Holders;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.CommonUi;
using MegaCrit.Sts2.Core.Nodes.Rewards;
using MegaCrit.Sts2.Core.Nodes.Debug.Multiplayer;
using MegaCrit.Sts2.Core.Nodes.Events;
using MegaCrit.Sts2.Core.Nodes.Events.Custom.CrystalSphere;
using MegaCrit.Sts2.Core.Nodes.Events.Custom.CrystalSphere;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Relics;
using MegaCrit.Sts2.Core.Nodes.Rewards;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.TopBar;
using MegaCrit.Sts2.Core.Nodes;
using MegaCrit.Sts2.Core.Rooms;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Nodes.Events.Custom.CrystalSphere;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Runs;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Events;
using MegaCrit.Sts2.Core.Nodes.Cards.Holders;
using MegaCrit.Sts2.Core.Nodes.CommonUi;
using MegaCrit.Sts2.Core.Nodes.Debug;
using MegaCrit.Sts2.Core.Nodes.Screens.CardSelection;
using MegaCrit.Sts2.Core.Nodes.Screens.CharacterSelect;
using MegaCrit.Sts2.Core.Nodes.Screens.Timeline;
using MegaCrit.Sts2.Core.Nodes.Screens.MainMenu;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Assets;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Nodes.Vfx.Backgrounds.Doorways;
using MegaCrit.Sts2.Core.CardSelection;
using MegaCrit.Sts2.Core.Logging;
using MegaCrit.Sts2.Core.Saves.Runs;
using MegaCrit.Sts2.Core.Unlocks;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Models.Properties;
using Godot;
using STS2RitsuLib.Modding;
using STS2RitsuLib.Multiplayer.Scopes;
using STS2RitsuLib.Patching.Core;
using STS2RitsuLib.Patching.Models;
using STS2RitsuLib.Scaffolding.Commands;
using STS2RitsuLib.Scaffolding.Content;
using STS2RitsuLib.Scaffolding.Content.Godot;
using STS2RitsuLib.Scaffolding.Content.Sync;
using STS2RitsuLib.Utils;
using STS2RitsuLib.Modding;namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mlnsxx : ModCardTemplate
{
    /// <summary>
    /// GetFramePathByType reads type; the constructor passes matching literal values instead of
    /// these constants.
    /// </summary>
    private const int energyCost = 1;
    private const CardType type = CardType.Skill;
    private const CardRarity rarity = CardRarity.Rare;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = true;

    /// <summary>
    /// MaxUpgradeLevel reports this field. SavedMaxUpgradeLevel and SetMaxUpgradeLevel both write
    /// it with no range check.
    /// </summary>
    private int _maxUpgradeLevel = 1;

    /// <summary>
    /// Marked SavedProperty, and its get/set pair reads and writes the same field MaxUpgradeLevel
    /// reports.
    /// </summary>
    [SavedProperty]
    public int SavedMaxUpgradeLevel { get => _maxUpgradeLevel; set => _maxUpgradeLevel = value; }
    public override int MaxUpgradeLevel => _maxUpgradeLevel;
    public void SetMaxUpgradeLevel(int value) => _maxUpgradeLevel = value;

    /// <summary>
    /// Declares that the card grants block, which matches the GainBlock call in OnPlay.
    /// </summary>
    public override bool GainsBlock => true;

    /// <summary>
    /// The base Mlszxx amount is 3, then 5 after an upgrade, and is mirrored in the Bsjs var;
    /// OnPlay reads this field, not the var.
    /// </summary>
    private int _mlszxxAmount = 3;
    /// <summary>
    /// Base block is 5, then 7 after an upgrade. It is mirrored in the Block var, which is what
    /// OnPlay actually passes to GainBlock.
    /// </summary>
    private int _baseBlock = 5;

    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new BsjsVar(_mlszxxAmount),
        new BlockVar(_baseBlock, ValueProp.Move)
    ];

    public override IEnumerable<CardKeyword> CanonicalKeywords =>
        [MyKeywords.Mltx, MyKeywords.MlJx];

    /// <summary>
    /// Adds a hover tip for the Mlszxx power that this card applies.
    /// </summary>
    protected override IEnumerable<IHoverTip> AdditionalHoverTips => [HoverTipFactory.FromPower<Mlszxx>()];

    protected override bool IsPlayable
    {
        get
        {
            // Base playability is kept, so the hand scan below can only add a restriction.
            if (!base.IsPlayable) return false;

            // Counts hand cards whose canonical keywords include Mlcf; a null keyword list counts
            // as not having it. A single match makes the card unplayable.
            int mlcfInHandCount = PileType.Hand.GetPile(Owner).Cards.Count(card => card.CanonicalKeywords != null && 
                card.CanonicalKeywords.Contains(MyKeywords.Mlcf));

            return mlcfInHandCount == 0;
        }
    }

    public override CardAssetProfile AssetProfile =>
        new CardAssetProfile("res://EVREVEL/ui/cards/mlnsxx.png", FramePath:GetFramePathByType());

    /// <summary>
    /// type is Skill here, so the skill frame is returned. Power shares that frame, and any other
    /// type falls back to the attack frame.
    /// </summary>
    private string GetFramePathByType() => type switch
    {
        CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
        CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
        CardType.Power => "res://EVREVEL/ui/kakuang/skill.png",
        _ => "res://EVREVEL/ui/kakuang/attack.png"
    };
    public Mlnsxx() : base(1, CardType.Skill, CardRarity.Rare, TargetType.Self, true) { }

    /// <summary>
    /// OnPlay doesn't await this void method. If the sound fails to load, playback is skipped. The
    /// Finished handler is attached before Play so the node frees itself after playback.
    /// </summary>
    private void PlayCastSound()
    {
        var sound = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mlheal.mp3");
        if (sound == null) return;
        var audioPlayer = new AudioStreamPlayer { Stream = sound };
        audioPlayer.Finished += () => audioPlayer.QueueFree();
        NCombatRoom.Instance?.AddChildSafely(audioPlayer);
        audioPlayer.Play();
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // The animation is awaited before the sound, effect, block and power.
        await CreatureCmd.TriggerAnim(Owner.Creature, "mfpz", Owner.Character.CastAnimDelay);
        
        PlayCastSound();
        
        // With no combat room or no node for the creature, only the visual effect is skipped;
        // block and power are still applied.
        var creatureNode = NCombatRoom.Instance?.GetCreatureNode(Owner.Creature);
        
        if (creatureNode != null)
        {
            var vfx = NGaseousImpactVfx.Create(creatureNode.VfxSpawnPosition, new Color("ffcc44"));
            NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(vfx);
        }
        
        // Block is taken from the Block var, with cardPlay passed along, rather than from the
        // _baseBlock field. It is awaited before the power is applied.
        await CreatureCmd.GainBlock(Owner.Creature, DynamicVars.Block, cardPlay, false);

        // Doubling applies when Mlfzjn is 0 or less. A base amount of 3 becomes 6, and an upgraded
        // 5 becomes 10. With 1 or more Mlfzjn, the plain amount is applied.
        int mlfzjnAmount = Owner.Creature.GetPowerAmount<Mlfzjn>();
        int amountToApply = _mlszxxAmount;
        
        if (mlfzjnAmount < 1)
        {
            amountToApply = _mlszxxAmount * 2;
        }
        
        // Applied to the owner, with the owner as source and this card as the cause, after the
        // block has been gained.
        await PowerCmd.Apply<Mlszxx>(
            choiceContext, 
            Owner.Creature, 
            amountToApply, 
            Owner.Creature, 
            this
            );
    }
    

    protected override void OnUpgrade()
    {
        // Each call adds 2 to both fields and copies each into its var. The Bsjs var and the field
        // stay equal, and the Block var, which OnPlay uses for block, goes from 5 to 7.
        _mlszxxAmount += 2;
        DynamicVars["EVREVEL-Bsjs"].BaseValue = _mlszxxAmount;
        _baseBlock += 2;
        DynamicVars.Block.BaseValue = _baseBlock;
    }
}
