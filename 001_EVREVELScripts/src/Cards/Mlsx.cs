/*
 * Defines a single-target attack card registered in EvrevelCardPool that stacks the Mlsxnl power
 * and can set off a rupture. When it is played on a target, it first reads how much Mlsxnl the
 * target already has. It then plays a sound, the cast animation and a purple splash, deals the
 * Damage variable and applies _applyStacks of Mlsxnl. If the earlier amount plus the new stacks
 * reaches ruptureThreshold, it hands off to RuptureHelper. Upgrading adds one stack per upgrade,
 * and the saved property keeps the upgrade cap across saves.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.DynamicVars;
using Godot;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using System.Linq;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using MegaCrit.Sts2.Core.Saves.Runs;
using EVREVEL.Scripts.Pools;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mlsx : ModCardTemplate
{
    /// <summary>
    /// Persisted through the run save and reading and writing the same field as SetMaxUpgradeLevel,
    /// so a raised cap survives reloads.
    /// </summary>
    [SavedProperty] public int SavedMaxUpgradeLevel
    {
        get => _maxUpgradeLevel;
        set => _maxUpgradeLevel = value;
    }

    /// <summary>
    /// Defaults to 1, allowing one upgrade; each further allowed upgrade adds one more Mlsxnl stack
    /// through OnUpgrade.
    /// </summary>
    public override int MaxUpgradeLevel => _maxUpgradeLevel;
    
    public void SetMaxUpgradeLevel(int value)
    {
        _maxUpgradeLevel = value;
    }
    
    private int _maxUpgradeLevel = 1;
    /// <summary>
    /// Stacks applied per play: 2 before upgrade and 3 after the first upgrade.
    /// </summary>
    private int _applyStacks = 2;

    private const int energyCost = 1;
    private const CardType type = CardType.Attack;
    private const CardRarity rarity = CardRarity.Uncommon;
    private const TargetType targetType = TargetType.AnyEnemy;
    private const bool shouldShowInCardLibrary = true;

    private const int BaseDamage = 5;
    private const int BaseRuptureAmount = 5;
    /// <summary>
    /// The rupture fires when the target's Mlsxnl amount before the play plus the stacks applied
    /// reaches this value. For example, 4 existing plus 2 reaches 6.
    /// </summary>
    private const int ruptureThreshold = 6;
    private const string scenePath = "res://EVREVEL/scenes/cards/overlays/cspy.tscn";

    /// <summary>
    /// 带唱片秘术卡牌
    /// </summary>
    public Mlsx() : base(
        energyCost,
        type,
        rarity,
        targetType,
        shouldShowInCardLibrary)
    {
    }

    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new DamageVar(BaseDamage, DamageProps.card),
        new EdbhVar(BaseRuptureAmount)
    ];

    public override IEnumerable<CardKeyword> CanonicalKeywords =>
    [
        MyKeywords.Cspy
    ];

    protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
    [
        HoverTipFactory.FromPower<Mlsxnl>()
    ];

    public override CardAssetProfile AssetProfile =>
        new(
            PortraitPath: "res://EVREVEL/ui/cards/mlsx.png",
            PoolFramePath: GetFramePathByType(),
            OverlayScenePath: scenePath
        );

    private string GetFramePathByType() => type switch
    {
        CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
        _ => "res://EVREVEL/ui/kakuang/attack.png"
    };
    
    /// <summary>
    /// Only paths ending in .mp3 or .wav are loaded; any other extension silently plays nothing.
    /// The player frees itself when playback finishes, so repeated plays do not pile up nodes.
    /// </summary>
    private void PlaySound(string soundPath)
    {
        AudioStream? audioStream = null;

        if (soundPath.EndsWith(".mp3"))
        {
            audioStream = GD.Load<AudioStreamMP3>(soundPath);
        }
        else if (soundPath.EndsWith(".wav"))
        {
            audioStream = GD.Load<AudioStreamWav>(soundPath);
        }

        if (audioStream != null)
        {
            var player = new AudioStreamPlayer();
            player.Stream = audioStream;
            player.Finished += () => player.QueueFree();
        
            // The player is attached only when a combat room exists.
            NCombatRoom.Instance?.AddChildSafely(player);
            player.Play();
        }
    }

    private int GetTargetCurrentMlsxnlAmount(MegaCrit.Sts2.Core.Entities.Creatures.Creature target)
    {
        // Returns 0 when the target has no power list or no Mlsxnl; if there are several, only the
        // first one's Amount counts.
        var existingPower = target.Powers?.OfType<Mlsxnl>().FirstOrDefault();
        return existingPower?.Amount ?? 0;
    }
    
    private int GetBaseDamage()
    {
        return (int)DynamicVars.Damage.BaseValue;
    }
    
    private async Task TriggerRupture(PlayerChoiceContext choiceContext, int ruptureAmount)
    {
        await RuptureHelper.TriggerRupture(choiceContext, Owner, ruptureAmount, this);
    }
    
    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        if (cardPlay.Target is { } target)
        {
            var stackCount = _applyStacks;
            // Read before damage and power application, so the threshold check uses this snapshot
            // plus stackCount rather than re-reading the target afterwards.
            var currentMlsxnl = GetTargetCurrentMlsxnlAmount(target);
            var totalCount = currentMlsxnl + stackCount;
            
            PlaySound("res://EVREVEL/sounds/mledsf.mp3");
            
            await CreatureCmd.TriggerAnim(Owner.Creature, "Cast", Owner.Character.CastAnimDelay);

            var targetCreatureNode = NCombatRoom.Instance?.GetCreatureNode(cardPlay.Target);
            if (targetCreatureNode != null)
            {
                var splashEffect = NSplashVfx.Create(targetCreatureNode.VfxSpawnPosition, new Godot.Color("aa44ff"));
                NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(splashEffect);
            }
            
            await CreatureCmd.Damage(
                choiceContext,
                cardPlay.Target,
                DynamicVars.Damage,
                Owner.Creature,
                this
            );

            // When _applyStacks is 0 or less, the apply step is skipped, but the threshold check
            // still runs on the existing amount alone.
            if (stackCount > 0)
            {
                await PowerCmd.Apply<Mlsxnl>(
                    choiceContext,
                    cardPlay.Target,
                    stackCount,
                    Owner.Creature,
                    this
                );
            }

            // For example, after an upgrade, stackCount is 3, so a target already holding 3
            // reaches 6 and ruptures.
            if (totalCount >= ruptureThreshold)
            {
                // The burst size comes from the base value of the "EVREVEL-Edbh" variable, which
                // starts at BaseRuptureAmount (5), rather than from the stack count.
                var ruptureVar = DynamicVars["EVREVEL-Edbh"];
                var ruptureIncrement = (int)ruptureVar.BaseValue;
                await TriggerRupture(choiceContext, ruptureIncrement);
            }
        }
    }

    protected override void OnUpgrade()
    {
        _applyStacks++;
    }
}
