// Stand-in for the host game: visual effect nodes. Their factories return null: nothing is drawn here.
using Godot;
using MegaCrit.Sts2.Core.Entities.Creatures;

namespace MegaCrit.Sts2.Core.Nodes.Vfx;

public partial class NGaseousImpactVfx : Node2D
{
    public static NGaseousImpactVfx? Create(Vector2 position, Color color) => null;
}

public partial class NSmokyVignetteVfx : Node2D
{
    public static NSmokyVignetteVfx? Create(Color inner, Color outer) => null;
}

public partial class NShivThrowVfx : Node2D
{
    public static NShivThrowVfx? Create(Creature from, Creature to, Color color) => null;
}

public partial class NGroundFireVfx : Node2D
{
    public static IEnumerable<string> AssetPaths => [];

    public static NGroundFireVfx? Create(Creature creature, VfxColor color = VfxColor.Default) => null;
}

public partial class NSplashVfx : Node2D
{
    public static NSplashVfx? Create(Vector2 position, Color color) => null;
}

public partial class NHorizontalLinesVfx : Node2D
{
    public static NHorizontalLinesVfx? Create(Color color, double duration, bool fromLeft = true) => null;
}

public partial class NPoisonImpactVfx : Node2D
{
    public static NPoisonImpactVfx? Create(Creature creature) => null;
}

public partial class NBolasVfx : Node2D
{
    public static NBolasVfx? Create(Creature from, Creature? to) => null;
}

public partial class NFireBurningVfx : Node2D
{
    public static NFireBurningVfx? Create(Creature creature) => null;
}

public partial class NHyperbeamVfx : Node2D
{
    public static NHyperbeamVfx? Create(Creature from, Creature to) => null;
}

public partial class NHyperbeamImpactVfx : Node2D
{
    public static NHyperbeamImpactVfx? Create(Creature from, Creature to) => null;
}
