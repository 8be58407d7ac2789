/*
 * Drives the character's sprite animations in the current combat room by choosing which
 * AnimatedSprite2D child of the room's Visuals node is visible and playing it. Every method looks
 * the nodes up by name on each call instead of caching them. Each method silently does nothing
 * when there is no combat room, no Visuals node or no required sprite. The attack methods hide
 * Idle and leave their own sprite showing; only SwitchToIdle brings Idle back after them, so
 * callers pair the two.
 */
using System;
using System.Threading.Tasks;
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Nodes.Rooms;

namespace Brinovik.BrinovikCode;

public static class BrinovikAnimHelper
{
    public static async Task PlayAttackAsync(Creature creature, float duration = 3f)
    {
        var visuals = FindVisuals();
        if (visuals == null) return;

        var idle = visuals.FindChild("Idle", true) as AnimatedSprite2D;
        var attack = visuals.FindChild("Attack", true) as AnimatedSprite2D;
        if (idle == null || attack == null) return;

        // Stopping and resetting to frame 0 restarts the animation from its start, even if it was
        // mid-play.
        attack.Stop();
        attack.Frame = 0;
        idle.Visible = false;
        attack.Visible = true;
        attack.Play("Attack");

        // The returned task completes when TriggerAnim's task does; the empty trigger name and the
        // duration are passed through unchanged.
        await CreatureCmd.TriggerAnim(creature, "", duration);
    }

    public static async Task PlayMagicAttackAsync(Creature creature, float delay = 3f)
    {
        var visuals = FindVisuals();
        if (visuals == null) return;

        var idle = visuals.FindChild("Idle", true) as AnimatedSprite2D;
        var attack = visuals.FindChild("Attack", true) as AnimatedSprite2D;
        var magic = visuals.FindChild("Magic", true) as AnimatedSprite2D;
        if (idle == null || attack == null || magic == null) return;

        magic.Stop();
        magic.Frame = 0;
        idle.Visible = false;
        // Attack is hidden as well, so only Magic shows.
        attack.Visible = false;
        magic.Visible = true;
        magic.Play("Magic");

        await CreatureCmd.TriggerAnim(creature, "", delay);
    }

    public static void PlayHitOnce()
    {
        var visuals = FindVisuals();
        if (visuals == null) return;

        var idle = visuals.FindChild("Idle", true) as AnimatedSprite2D;
        var attack = visuals.FindChild("Attack", true) as AnimatedSprite2D;
        var magic = visuals.FindChild("Magic", true) as AnimatedSprite2D;
        var hit = visuals.FindChild("Hit", true) as AnimatedSprite2D;
        // Only Hit is required; Idle, Attack and Magic are each handled only when present.
        if (hit == null) return;

        // Captured before Idle is hidden, so the finish handler restores Idle only if it was
        // showing when the hit began.
        bool idleWasVisible = idle?.Visible == true;
        if (idle != null) idle.Visible = false;
        if (attack != null) { attack.Stop(); attack.Visible = false; }
        if (magic != null) { magic.Stop(); magic.Visible = false; }

        hit.Stop();
        hit.Frame = 0;
        hit.Visible = true;
        hit.Play("Hit");

        // Declared before assignment so the lambda can refer to itself and unsubscribe, making the
        // handler run once per call.
        Action onFinish = null;
        onFinish = () =>
        {
            hit.AnimationFinished -= onFinish;
            hit.Stop();
            hit.Visible = false;
            if (idleWasVisible && idle != null)
            {
                idle.Visible = true;
                idle.Frame = 0;
                idle.Play("Idle");
            }
        };
        hit.AnimationFinished += onFinish;
    }

    public static void PlayDeath()
    {
        var visuals = FindVisuals();
        if (visuals == null) return;

        var idle = visuals.FindChild("Idle", true) as AnimatedSprite2D;
        var attack = visuals.FindChild("Attack", true) as AnimatedSprite2D;
        var magic = visuals.FindChild("Magic", true) as AnimatedSprite2D;
        var hit = visuals.FindChild("Hit", true) as AnimatedSprite2D;
        // Lowercase "death" is both the node name and the animation name.
        var death = visuals.FindChild("death", true) as AnimatedSprite2D;
        if (death == null) return;

        if (idle != null) { idle.Stop(); idle.Visible = false; }
        if (attack != null) { attack.Stop(); attack.Visible = false; }
        if (magic != null) { magic.Stop(); magic.Visible = false; }
        if (hit != null) { hit.Stop(); hit.Visible = false; }

        death.Stop();
        death.Frame = 0;
        death.Visible = true;
        // Nothing here switches back to Idle afterwards.
        death.Play("death");
    }

    public static void SwitchToIdle()
    {
        var visuals = FindVisuals();
        if (visuals == null) return;

        var idle = visuals.FindChild("Idle", true) as AnimatedSprite2D;
        var attack = visuals.FindChild("Attack", true) as AnimatedSprite2D;
        var magic = visuals.FindChild("Magic", true) as AnimatedSprite2D;
        var death = visuals.FindChild("death", true) as AnimatedSprite2D;
        if (idle == null) return;

        if (attack != null) { attack.Stop(); attack.Visible = false; }
        if (magic != null) { magic.Stop(); magic.Visible = false; }
        if (death != null) { death.Stop(); death.Visible = false; }

        idle.Visible = true;
        idle.Frame = 0;
        idle.Play("Idle");
    }

    private static Node2D FindVisuals()
    {
        // A null room instance makes every caller return early.
        var room = NCombatRoom.Instance;
        if (room == null) return null;
        // The recursive search returns the first node named Visuals anywhere under the room; a
        // match that isn't a Node2D yields null.
        return room.FindChild("Visuals", true) as Node2D;
    }

    /// <summary>
    /// Returns the named sprite under Visuals, or null when the room, Visuals or a sprite of that
    /// name is missing.
    /// </summary>
    private static AnimatedSprite2D FindSprite(string name)
    {
        var visuals = FindVisuals();
        if (visuals == null) return null;
        return visuals.FindChild(name, true) as AnimatedSprite2D;
    }
}
