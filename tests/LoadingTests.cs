using MegaCrit.Sts2.Core.Modding;
using MegaCrit.Sts2.Host;

namespace Tests;

public class LoadingTests
{
    [Fact]
    public void BothModsStartThroughTheirInitializers()
    {
        Host.LoadMods();
        Assert.Contains("Brinovik.Brinovik.MainFile.Initialize", ModLoader.Initialized);
        Assert.NotNull(BaseLib.Config.ModConfigRegistry.Get("Brinovik"));
    }
}
