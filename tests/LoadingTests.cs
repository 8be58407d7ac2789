using System.Reflection;
using MegaCrit.Sts2.Core.Modding;

namespace Tests;

public class LoadingTests
{
    [Fact]
    public void BothModsStartThroughTheirInitializers()
    {
        ModLoader.Load(Assembly.Load("EVREVEL"), Assembly.Load("Brinovik"));
        Assert.Contains("Brinovik.Brinovik.MainFile.Initialize", ModLoader.Initialized);
        Assert.NotNull(BaseLib.Config.ModConfigRegistry.Get("Brinovik"));
    }
}
