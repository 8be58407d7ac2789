// Stand-in for the host game: whether the game runs under its own test mode (never, here).
namespace MegaCrit.Sts2.Core.TestSupport;

public static class TestMode
{
    public static bool IsOff => true;
}
