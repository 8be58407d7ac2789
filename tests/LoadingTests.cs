using MegaCrit.Sts2.Core.Modding;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Host;

namespace Tests;

public class LoadingTests
{
    [Fact]
    public void BothModsStartThroughTheirInitializersAndRegisterTheirContent()
    {
        Host.LoadMods();
        Assert.Contains("EVREVEL.Scripts.Entry.Init", ModLoader.Initialized);
        Assert.Contains("Brinovik.Brinovik.MainFile.Initialize", ModLoader.Initialized);
        foreach (var mod in new[] { "EVREVEL", "Brinovik" })
        {
            var models = ModelDb.All.Where(m => m.GetType().Assembly.GetName().Name == mod).ToList();
            Assert.Contains(models, m => m is CardModel);
            Assert.Contains(models, m => m is RelicModel);
            Assert.Single(models.OfType<CharacterModel>());
        }
    }
}
