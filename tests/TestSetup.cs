// The host stand-in keeps one run and one fight at a time (as the game does), so tests run one after another,
// and each starts from a fresh profile (no epochs obtained).
using System.Reflection;
using MegaCrit.Sts2.Core.Unlocks;
using Xunit.Sdk;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: Tests.FreshProfile]

namespace Tests;

[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Method)]
public sealed class FreshProfileAttribute : BeforeAfterTestAttribute
{
    public override void Before(MethodInfo methodUnderTest) => UnlockState.Current = new UnlockState();
}
