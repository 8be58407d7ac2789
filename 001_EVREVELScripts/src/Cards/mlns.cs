/*
 * Defines a one-energy, self-targeted Skill card, registered into EvrevelCardPool, that spends a
 * fixed amount first on removing its owner's Mlyq stacks and then on mana. On play it triggers the
 * "jsbuff" animation and plays a sound. It then removes up to _manaGainBase stacks of Mlyq and
 * passes whatever is left of that amount to ManaConstants.GainMana. The CurseConsume computed var
 * repeats the same Math.Min, so the value it exposes matches what a play would remove. The card
 * can't be played while any card in hand has the Mlcf keyword. Upgrading raises the amount by two
 * and writes it into the Mlxh var.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Godot;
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
using MegaCrit.Sts2.Core.Nodes.Cards;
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
using EVREVEL.Scripts;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using STS2RitsuLib.Cards.DynamicVars;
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
using STS2RitsuLib.Modding;using EVREVEL.Scripts.DynamicVars;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mlns : ModCardTemplate
{
    /// <summary>
    /// The base constructor and GetFramePathByType both read these constants; type being Skill is
    /// what selects the skill frame.
    /// </summary>
    private const int energyCost = 1;
    private const CardType type = CardType.Skill;
    private const CardRarity rarity = CardRarity.Uncommon;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = true;

    /// <summary>
    /// MaxUpgradeLevel reports this field. SavedMaxUpgradeLevel and SetMaxUpgradeLevel both write
    /// it directly, with no range check.
    /// </summary>
    private int _maxUpgradeLevel = 1;

    /// <summary>
    /// Marked SavedProperty, and its get/set pair reads and writes the same field that
    /// MaxUpgradeLevel reports.
    /// </summary>
    [SavedProperty]
    public int SavedMaxUpgradeLevel { get => _maxUpgradeLevel; set => _maxUpgradeLevel = value; }
    public override int MaxUpgradeLevel => _maxUpgradeLevel;
    public void SetMaxUpgradeLevel(int value) => _maxUpgradeLevel = value;

    /// <summary>
    /// The amount split between removing Mlyq and gaining mana: 4 at first, 6 after one upgrade.
    /// OnPlay reads this field, while the CurseConsume var reads the Mlxh var that OnUpgrade keeps
    /// in step with it.
    /// </summary>
    private int _manaGainBase = 4;

    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new MlxhVar(_manaGainBase),
        ModCardVars.Computed("CurseConsume", 0m, (card, target) =>
        {
            // A missing card, owner or creature yields 0 instead of throwing, so the var can be
            // evaluated with no owner.
            if (card == null) return 0m;
            var creature = card.Owner?.Creature;
            if (creature == null) return 0m;
            // Same cap as OnPlay. With Mlxh at 4, a Mlyq amount of 3 returns 3, and an amount of 6
            // returns 4.
            int manaGain = (int)card.DynamicVars["EVREVEL-Mlxh"].BaseValue;
            int curse = creature.GetPowerAmount<Mlyq>();
            return Math.Min(curse, manaGain);
        })
    ];

    public override IEnumerable<CardKeyword> CanonicalKeywords =>
        [MyKeywords.Mltx, MyKeywords.MlJx];

    protected override bool IsPlayable
    {
        get
        {
            // Base playability is kept, so the hand scan below can only add a restriction.
            if (!base.IsPlayable) return false;

            // Counts cards in the owner's hand whose canonical keywords include Mlcf; a null
            // keyword list counts as not having it. A single match is enough to block the play.
            int mlcfInHandCount = PileType.Hand.GetPile(Owner).Cards.Count(card =>
                card.CanonicalKeywords != null && card.CanonicalKeywords.Contains(MyKeywords.Mlcf));

            return mlcfInHandCount == 0;
        }
    }

    public override CardAssetProfile AssetProfile =>
        new CardAssetProfile("res://EVREVEL/ui/cards/mlns.png", FramePath:GetFramePathByType());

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
    public Mlns() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary) { }

    /// <summary>
    /// OnPlay doesn't await this void method. A sound that fails to load just skips playback. The
    /// Finished handler is attached before Play so the player node frees itself once playback ends.
    /// </summary>
    private void PlayCastSound()
    {
        var sound = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mlmfrh.mp3");
        if (sound == null) return;
        var player = new AudioStreamPlayer { Stream = sound };
        player.Finished += () => player.QueueFree();
        NCombatRoom.Instance?.AddChildSafely(player);
        player.Play();
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // The animation is awaited first, so the sound and the Mlyq change come after it.
        await CreatureCmd.TriggerAnim(Owner.Creature, "jsbuff", Owner.Character.CastAnimDelay);

        PlayCastSound();
        
        // Worked example with 4 to spend: Mlyq 3 removes 3 and gains 1 mana; Mlyq 6 removes 4 and
        // gains nothing; Mlyq 0 skips removal and gains all 4.
        int currentCurse = Owner.Creature.GetPowerAmount<Mlyq>();
        int manaToGain = _manaGainBase;

        if (currentCurse > 0)
        {
            int curseToRemove = Math.Min(currentCurse, manaToGain);
            if (curseToRemove > 0)
            {
                // Removal is a negative Apply, with the owner as both target and source and this
                // card as the cause. The remaining amount drops only after that await completes.
                await PowerCmd.Apply<Mlyq>(choiceContext, Owner.Creature, -curseToRemove, Owner.Creature, this);
                manaToGain -= curseToRemove;
            }
        }

        // Skipped when removal used up the whole amount, so GainMana is never called with zero.
        if (manaToGain > 0)
        {
            await ManaConstants.GainMana(Owner, manaToGain);
        }
    }

    protected override void OnUpgrade()
    {
        // Adds 2 on every call, and the copy into the Mlxh var keeps CurseConsume in step with
        // OnPlay: both see 6 after the first upgrade.
        _manaGainBase += 2;
        DynamicVars["EVREVEL-Mlxh"].BaseValue = _manaGainBase;
    }
}
