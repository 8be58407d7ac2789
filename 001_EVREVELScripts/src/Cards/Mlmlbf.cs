/*
 * Zero-cost skill that turns the owner's current mana into the same amount of Strength and adds
 * one stack of the Mlmlbfbnl power, which is told how much Strength was granted. When the card is
 * queued, it plays the cast animation and then a sound. On play, it reads mana once; with no owner
 * or zero mana, nothing happens. The PowerCount var previews the same figure, and upgrading adds
 * Exhaust.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Powers;
using MegaCrit.Sts2.Core.Saves.Runs;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Combat.SecondaryResources;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using EVREVEL.Scripts.Pools;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mlmlbf : ModCardTemplate
{
    private const int energyCost = 0;
    private const CardType type = CardType.Skill;
    private const CardRarity rarity = CardRarity.Common;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = true;
    private const int ManaCost = 0;
    /// <summary>
    /// Upgrade cap, 1 by default; SavedMaxUpgradeLevel and SetMaxUpgradeLevel write it, and
    /// MaxUpgradeLevel reports it.
    /// </summary>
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

    public Mlmlbf() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
    {
    }

    protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
    [
        HoverTipFactory.FromPower<Mlmlbfbnl>()
    ];

    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        ModCardVars.Computed("PowerCount", 0m, (card, target) =>
        {
            if (card?.Owner == null) return 0m;
            
            int manaValue = SecondaryResourceCmd.Get(card.Owner, ManaConstants.FullId);
            // With Multiplier 1 the preview equals current mana, so 4 mana shows 4, matching the
            // Strength OnPlay applies.
            return manaValue * Multiplier;
        })
    ];

    private const decimal Multiplier = 1m;


    public override IEnumerable<CardKeyword> CanonicalKeywords => [MyKeywords.Mltx];

    public override CardAssetProfile AssetProfile => new(
        PortraitPath: "res://EVREVEL/ui/cards/mlmlbf.png",
        FramePath: GetFramePathByType()
    );

    private string GetFramePathByType()
    {
        return type switch
        {
            CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",  
            _               => "res://EVREVEL/ui/kakuang/skill.png"
        };
    }
    
    /// <summary>
    /// Plays a one-off sound through a new AudioStreamPlayer attached to the combat room. The
    /// Finished handler frees that player so casts don't pile up nodes. If the file fails to load,
    /// nothing plays.
    /// </summary>
    private void PlayCastSound()
    {
        var sfx = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mlmfrh.mp3");
        if (sfx != null)
        {
            var player = new AudioStreamPlayer();
            player.Stream = sfx;
            player.Finished += () => player.QueueFree();
            NCombatRoom.Instance?.AddChildSafely(player);
            player.Play();
        }
    }

    public override async Task OnEnqueuePlayVfx(Creature? target)
    {
        // The cast animation is awaited before the sound starts.
        await CreatureCmd.TriggerAnim(Owner.Creature, "cast", Owner.Character.CastAnimDelay);
        PlayCastSound();
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        var player = this.Owner;
    
        // Mana is read once here, and that value drives both the Strength and the tally; this
        // method does not change the mana total.
        int manaBasedStrength = player != null ? SecondaryResourceCmd.Get(player, ManaConstants.FullId) : 0;
        
        if ((player != null) && (manaBasedStrength > 0))
        {
            int amount = manaBasedStrength;
            if (amount > 0)
            {
                await PowerCmd.Apply<StrengthPower>(
                    choiceContext, 
                    player.Creature,
                    amount,
                    player.Creature,
                    this);
                
                // Applied after Strength and before AddTotalStrength so the power exists when it
                // is fetched. With 4 mana, the owner gains 4 Strength, Mlmlbfbnl rises by 1 and
                // its total grows by 4.
                await PowerCmd.Apply<Mlmlbfbnl>(
                    choiceContext,
                    player.Creature,
                    1m,
                    player.Creature,
                    this);
                
                // The null-conditional call skips the tally if the power is not on the creature.
                player.Creature.GetPower<Mlmlbfbnl>()?.AddTotalStrength(amount);
                
                // The impact effect spawns only when the combat room can find the owner's node.
                var creatureNode = NCombatRoom.Instance?.GetCreatureNode(player.Creature);
                if (creatureNode != null)
                {
                    var gaseousVfx = NGaseousImpactVfx.Create(
                        creatureNode.VfxSpawnPosition, 
                        new Color("ffaa44")
                    );
                    NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(gaseousVfx);
                }
            }
        }
    }
    
    protected override void OnUpgrade()
    {
        // Upgrading changes only the keyword set; cost and Strength amount stay the same.
        AddKeyword(CardKeyword.Exhaust);
    }
}
