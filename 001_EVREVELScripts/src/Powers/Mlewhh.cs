/*
 * Shows a blue screen tint and floating particles while this buff has a positive amount, and
 * multiplies gains of two related powers on the same owner. AfterPowerAmountChanged compares the
 * current amount with _lastAmount to tell a first gain, a drop to zero and a later change apart,
 * then creates, fades or frees the overlay and particles to match. AfterDeath takes the same
 * visuals down once the last hittable enemy dies, then removes the power. The overlay and particle
 * nodes are added to the run's global UI and kept in fields so the teardown paths can reach them.
 */
using Godot;
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Nodes.Vfx.Backgrounds;
using MegaCrit.Sts2.Core.TestSupport;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Powers;
[RegisterPower]
public class Mlewhh : ModPowerTemplate
{
    /// <summary>
    /// Full-screen tint created on the first gain; its alpha is tweened to follow the amount.
    /// </summary>
    private ColorRect? _overlay;
    private Node? _particles;
    private const string ParticleScenePath = "res://EVREVEL/scenes/floating_particles.tscn";
    /// <summary>
    /// Cached after the first successful load, so later gains do not load the scene again.
    /// </summary>
    private PackedScene? _particleScene;
    
    public override PowerType Type => PowerType.Buff;

    public override PowerStackType StackType => PowerStackType.Single;

    public override PowerAssetProfile AssetProfile => new PowerAssetProfile(
        IconAssetPath: "res://EVREVEL/ui/powers/mlewhh.png",
        BigIconAssetPath: "res://EVREVEL/ui/powers/mlewhh.png"
    );
    
    /// <summary>
    /// Amount seen on the previous call for this power, starting at 0. Comparing it with Amount is
    /// how the handler recognises the first gain, the drop to zero and an ordinary change.
    /// </summary>
    private int _lastAmount = 0;
    
    
    private void LoadParticleScene()
    {
        // A failed load leaves the field null, so the next call tries again.
        if (_particleScene == null)
        {
            _particleScene = GD.Load<PackedScene>(ParticleScenePath);
        }
    }
    
    
    private void CreateParticles()
    {
        LoadParticleScene();
        if (_particleScene != null)
        {
            _particles = _particleScene.Instantiate();
            NRun.Instance?.GlobalUi.AddChildSafely(_particles);
        }
    }
    
    private void RemoveParticles()
    {
        // Only a node that is still in the scene tree is queued for freeing and has its field
        // cleared.
        if (_particles != null && _particles.IsInsideTree())
        {
            _particles.QueueFree();
            _particles = null;
        }
    }
    
    private void RemoveOverlay()
    {
        if (_overlay != null && _overlay.IsInsideTree())
        {
            _overlay.QueueFree();
            _overlay = null;
        }
    }

    
    /// <summary>
    /// Called directly, or as a tween callback once the overlay has faded, so both nodes are
    /// released together.
    /// </summary>
    public void CleanupAllEffects()
    {
        RemoveOverlay();
        RemoveParticles();
    }
    
    private void PlayDisappearSound()
    {
        var sound = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mlsjtzfz.mp3");
        if (sound != null)
        {
            var audioPlayer = new AudioStreamPlayer();
            audioPlayer.Stream = sound;
            // Each playback gets its own audio player, which frees itself when the sound finishes.
            audioPlayer.Finished += () => audioPlayer.QueueFree();
            NCombatRoom.Instance?.AddChildSafely(audioPlayer);
            audioPlayer.Play();
        }
    }

    public override async Task AfterDeath(PlayerChoiceContext choiceContext, Creature target, bool wasRemovalPrevented, float deathAnimLength)
    {
        // Continues only when the dead creature is an enemy and no hittable enemies remain.
        if (!target.Side.Equals(CombatSide.Enemy) || CombatState.HittableEnemies.Any()) return;
        
        var vfx = NSmokyVignetteVfx.Create(new Color("88aaff"), new Color("88aaff"));
        if (vfx != null)
        {
            NRun.Instance?.GlobalUi.AddChildSafely(vfx);
        }
        
        PlayDisappearSound();
        
        // Fades the tint to transparent over 0.3 s and then frees it. The callback checks again
        // because the node may already have been freed by then.
        if (_overlay != null && _overlay.IsInsideTree())
        {
            var tween = _overlay.CreateTween();
            tween.TweenProperty(_overlay, "color:a", 0.0f, 0.3f);
            tween.TweenCallback(Callable.From(() => {
                if (_overlay != null && _overlay.IsInsideTree())
                {
                    _overlay.QueueFree();
                    _overlay = null;
                }
            }));
        }
        else
        {
            // An overlay that is not in the tree is only forgotten here, not freed.
            _overlay = null;
        }

        if (_particles != null && _particles.IsInsideTree())
        {
            _particles.QueueFree();
            _particles = null;
        }

        await PowerCmd.Remove(this);
    }
    
    public override async Task AfterPowerAmountChanged(
        PlayerChoiceContext choiceContext,
        PowerModel power,
        decimal amount,
        Creature? applier,
        CardModel? cardSource)
    {
        if (power == this)
        {
            var currentAmount = Amount;
            // First gain: the tint starts fully transparent and fades in to alpha 0.3 over 0.5 s,
            // and particles are spawned.
            if (_lastAmount == 0 && currentAmount > 0)
            {
                var vfx = NSmokyVignetteVfx.Create(new Color("88aaff"), new Color("88aaff"));
                if (vfx != null)
                {
                    NRun.Instance?.GlobalUi.AddChildSafely(vfx);
                }
                
                _overlay = new ColorRect();
                _overlay.Color = new Color(0.53f, 0.66f, 1.0f, 0.0f);
                _overlay.Size = NRun.Instance?.GlobalUi.GetViewport().GetVisibleRect().Size ?? Vector2.Zero;
                _overlay.SizeFlagsHorizontal = Control.SizeFlags.ExpandFill;
                _overlay.SizeFlagsVertical = Control.SizeFlags.ExpandFill;
                // Ignore lets clicks pass through the tint to the UI underneath.
                _overlay.MouseFilter = Control.MouseFilterEnum.Ignore;
                NRun.Instance?.GlobalUi.AddChildSafely(_overlay);
                
                var tween = _overlay.CreateTween();
                tween.TweenProperty(_overlay, "color:a", 0.3f, 0.5f);
                
                CreateParticles();
            }
            else if (_lastAmount > 0 && currentAmount == 0)
            {
                // Drop to zero: the sound and vignette play, then the tint fades out over 0.3 s
                // and CleanupAllEffects runs as the tween's last step. Without a live overlay,
                // cleanup runs at once.
                PlayDisappearSound();
                
                var vfx = NSmokyVignetteVfx.Create(new Color("88aaff"), new Color("88aaff"));
                if (vfx != null)
                {
                    NRun.Instance?.GlobalUi.AddChildSafely(vfx);
                }
                
                if (_overlay != null && _overlay.IsInsideTree())
                {
                    var tween = _overlay.CreateTween();
                    tween.TweenProperty(_overlay, "color:a", 0.0f, 0.3f);
                    tween.TweenCallback(Callable.From(CleanupAllEffects));
                }
                else
                {
                    CleanupAllEffects();
                }
            }
            else if (currentAmount > 0 && _overlay != null && _overlay.IsInsideTree())
            {
                // Alpha starts at 0.2 and rises 0.1 per stack, clamped to 0.2–0.8. An amount of 3
                // gives 0.5, and an amount of 7 would give 0.9, which is clamped to 0.8.
                float targetAlpha = Mathf.Clamp(0.2f + currentAmount * 0.1f, 0.2f, 0.8f);
                var tween = _overlay.CreateTween();
                tween.TweenProperty(_overlay, "color:a", targetAlpha, 0.2f);
            }
            
            // Updated on every call for this power, so the next call compares against it.
            _lastAmount = currentAmount;
        }
        
        // When Mlyq or Mlnl1 on the same owner gains a positive amount, an extra (Amount + 1) *
        // amount - amount, which equals Amount * amount, is applied on top. With Amount 2 and a
        // gain of 3 the extra is 6, for a total gain of 9. The gain is cast to int, so a gain
        // below 1 becomes 0 and is skipped.
        if (power.Owner == Owner && !_isApplying && (power is Mlyq || power is Mlnl1) && 
            amount > 0 && Amount > 0 && (Amount + 1) * (int)amount - (int)amount > 0)
        {
            // The extra Apply re-enters this handler, and the flag stops it from multiplying its
            // own gain.
            _isApplying = true;
            try
            {
                await PowerCmd.Apply(choiceContext, power, Owner, (Amount + 1) * (int)amount - (int)amount, applier ?? Owner, cardSource);
            }
            finally
            {
                _isApplying = false;
            }
        }
    }
    
    
    /// <summary>
    /// Static, so this guard is shared by every instance of the power.
    /// </summary>
    private static bool _isApplying = false;
}
