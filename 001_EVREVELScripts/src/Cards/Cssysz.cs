/*
 * Defines a one-cost, self-targeted Skill card that only becomes available through the
 * EVREVELAct3Epoch requirement. When played, it runs the cast animation and a sound, asks the
 * player to pick one card from hand, and gives the picked card the Cspy keyword through
 * CspyKeywordHelper. It then triggers a rupture whose size comes from its EdbhVar. The max upgrade
 * level lives in one private field shared by the saved property, the override and the setter.
 * Upgrading only lowers the energy cost.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.CardSelection;
using MegaCrit.Sts2.Core.DevConsole;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.Saves.Runs;
using Godot;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using EVREVEL.Scripts;
using EVREVEL.Scripts.DynamicVars;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Timeline;
using STS2RitsuLib.Interop.AutoRegistration;
using EVREVEL.Scripts.Keywords;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
[RequireEpoch(typeof(EVREVELAct3Epoch))]
public class Cssysz()
    : ModCardTemplate(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
{
    private const int energyCost = 1;
    private const CardType type = CardType.Skill;
    private const CardRarity rarity = CardRarity.Uncommon;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = true;

    /// <summary>
    /// Save and load go through this property into _maxUpgradeLevel, which MaxUpgradeLevel reports
    /// and SetMaxUpgradeLevel also writes, so all three share one value that starts at 1.
    /// </summary>
    [SavedProperty] public int SavedMaxUpgradeLevel { get => _maxUpgradeLevel; set => _maxUpgradeLevel = value; }

    private int _maxUpgradeLevel = 1;
    
    public override int MaxUpgradeLevel => _maxUpgradeLevel;

    public void SetMaxUpgradeLevel(int value)
    {
        _maxUpgradeLevel = value;
    }
    
    /// <summary>
    /// The value 2 is read back in OnPlay through the "EVREVEL-Edbh" key as the rupture count.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new EdbhVar(2)
    ];

    public override IEnumerable<CardKeyword> CanonicalKeywords =>
    [
        MyKeywords.Cspy
    ];
    
    public override CardAssetProfile AssetProfile => new(
    	portraitPath: "res://EVREVEL/ui/cards/cssysz.png",
    	framePath: GetFramePathByType(),
    	overlayScenePath: "res://EVREVEL/scenes/cards/overlays/cspy.tscn"
    );

    /// <summary>
    /// type is a constant Skill, so this switch always returns the skill frame; the other arms only
    /// matter if that constant changes.
    /// </summary>
    private string GetFramePathByType() => type switch
    {
        CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
        CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
        CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
        _ => "res://EVREVEL/ui/cardframe.png"
    };
    
    // ⭐ 播放施法音效的方法
    private void PlayCastSound()
    {
        // The stream is loaded again on every cast; if the load returns null, no player is created
        // and no sound plays.
        var sound = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/cssysz.mp3");
        if (sound != null)
        {
            var player = new AudioStreamPlayer();
            player.Stream = sound;
            // The player frees itself once playback ends, so a finished cast does not leave its
            // node behind.
            player.Finished += () => player.QueueFree();
            NCombatRoom.Instance?.AddChildSafely(player);
            player.Play();
        }
    }
    
    // ⭐ 破裂触发方法(调用共享库)
    private async Task TriggerRupture(PlayerChoiceContext choiceContext, int totalCount)
    {
        // Passes this card as the source and its Owner to the shared rupture helper, so OnPlay
        // only has to supply the count.
        await RuptureHelper.TriggerRupture(
            choiceContext, 
            Owner, 
            totalCount, 
            this,  
            true);
    }

    /// <summary>
    /// The order is fixed: the animation is awaited before the sound and the hand selection, and
    /// the rupture runs only after the keyword is applied. The Edbh value is a decimal cast to int,
    /// so 2 stays a count of 2.
    /// </summary>
    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // 播放施法动画
        await CreatureCmd.TriggerAnim(
            Owner.Creature, 
            "Cast", 
            Owner.Character.CastAnimDelay);
            
        PlayCastSound();
        
        // 从手牌中选择1张牌
        IEnumerable<CardModel> selectedCards = await CardSelectCmd.FromHand(
            choiceContext,
            base.Owner,
            new CardSelectorPrefs(CardSelectorPrefs.EnchantSelectionPrompt, 1),
            null,
            this);

        // The prompt asks for one card; if the selection comes back empty, the loop applies
        // nothing and the rupture below still fires.
        foreach (var card in selectedCards)
        {
            // Cspy is applied through the helper rather than by editing the picked card's keywords
            // here.
            CspyKeywordHelper.Apply(card);
        }
        
        // ⭐ 触发破裂(空流线型)
        await TriggerRupture(choiceContext, (int)DynamicVars["EVREVEL-Edbh"].BaseValue);
    }

    protected override void OnUpgrade()
    {
        // The canonical cost of 1 drops to 0 on upgrade, and the guard keeps a cost that is
        // already 0 from going below zero.
        if (EnergyCost.Canonical > 0)
        {
            EnergyCost.UpgradeBy(-1);
        }
    }
}
