// Stand-in for the host game: waits, talk and think bubbles, sounds and visual effects. Nothing is drawn or played; each completes at once.
using Godot;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Nodes.Vfx;

namespace MegaCrit.Sts2.Core.Commands;

public static class Cmd
{
    public static Task Wait(float seconds, bool ignoreFastMode = false) => Task.CompletedTask;

    public static Task CustomScaledWait(float normalSeconds, float fastSeconds) => Task.CompletedTask;
}

public static class TalkCmd
{
    /// <summary>Lines spoken so far (speaker and text key), newest last.</summary>
    public static List<string> Spoken { get; } = [];

    public static void Play(LocString line, Creature speaker, VfxColor color = VfxColor.Default,
        VfxDuration duration = VfxDuration.Medium) => Spoken.Add($"{speaker.Name}: {line.GetFormattedText()}");
}

public static class ThinkCmd
{
    public static void Play(LocString line, Creature thinker, int duration = 2) =>
        TalkCmd.Spoken.Add($"{thinker.Name} (thinks): {line.GetFormattedText()}");
}

public static class SfxCmd
{
    public static void Play(string sfx, float volume = 1f) { }
}

public static class VfxCmd
{
    public static void PlayOnCreatureCenter(Creature creature, string vfx) { }
    public static void PlayOnCreature(Creature creature, string vfx) { }
    public static void PlayFullScreenInCombat(string vfx, Creature creature) { }
    public static void PlayVfx(Vector2 position, string vfx, Node2D? parent) { }
}
