// Stand-in for the Godot engine: sprite animation and sound nodes and their resources; nothing is shown or heard.
namespace Godot;

public class AnimatedSprite2D : Node2D
{
    // Raised when a non-looping animation ends; nothing plays here, so it is never raised.
    public event Action? AnimationFinished;

    public SpriteFrames? SpriteFrames { get; set; }

    public string Animation { get; set; } = "default";

    public int Frame { get; set; }

    public bool FlipH { get; set; }

    // Selects the animation (starting a different one from frame 0); no frames advance.
    public void Play(string? name = null, float customSpeed = 1f, bool fromEnd = false)
    {
        if (name != null && name != Animation)
        {
            Animation = name;
            Frame = 0;
        }
    }

    public void Stop() => Frame = 0;
}

// The named animations a sprite can play; a new one holds "default", as in Godot.
public class SpriteFrames : Resource
{
    private readonly HashSet<string> _animations = new() { "default" };

    public void AddAnimation(string anim) => _animations.Add(anim);

    public bool HasAnimation(string anim) => _animations.Contains(anim);
}

public class AudioStreamPlayer : Node
{
    // Raised when playback ends; nothing plays here, so it is never raised.
    public event Action? Finished;

    public AudioStream? Stream { get; set; }

    public float VolumeDb { get; set; }

    public void Play(float fromPosition = 0f) { }
}

public class AudioStream : Resource
{
}

public class AudioStreamMP3 : AudioStream
{
}

public class AudioStreamWav : AudioStream
{
}
