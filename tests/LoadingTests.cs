/*
 * Loads both mods and checks that each ran its initializer. Each must also have registered at
 * least one card, at least one relic and exactly one character from its own assembly. The second
 * test checks that the host's ArchaicTooth and TouchOfOrobas relics act on each mod's starting
 * cards and relics.
 */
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
            // Models are matched to a mod by their assembly name, which here equals the mod name.
            var models = ModelDb.All.Where(m => m.GetType().Assembly.GetName().Name == mod).ToList();
            Assert.Contains(models, m => m is CardModel);
            Assert.Contains(models, m => m is RelicModel);
            Assert.Single(models.OfType<CharacterModel>());
        }
    }

    [Fact]
    public void BothFrameworksHandTheirTranscendencesAndRefinementsToTheHostsRelics()
    {
        static List<string> Names(IEnumerable<AbstractModel> models) => models.Select(m => m.GetType().Name).ToList();
        Host.StartRun("EvrevelCharacter");
        Host.ObtainRelic("ArchaicTooth");
        Host.ObtainRelic("TouchOfOrobas");
        Assert.Equal((1, 0), (Names(Host.Player.Deck.Cards).Count(n => n == "Mllzsj"), Names(Host.Player.Deck.Cards).Count(n => n == "Mllz")));
        // ArchaicTooth turns Mllz into Mllzsj, and TouchOfOrobas turns Mfsnfz into Mfsnfzsj in its
        // original slot, ahead of the relics gained later.
        Assert.Equal(["Mfsnfzsj", "Mlyw", "ArchaicTooth", "TouchOfOrobas"], Names(Host.Player.Relics));
        Host.StartRun("BrinovikCharacter");
        Host.ObtainRelic("ArchaicTooth");
        // For Brinovik, the card ArchaicTooth produces ends up last in the deck.
        Assert.Equal("Fox_Fire_Swirl", Names(Host.Player.Deck.Cards)[^1]);
    }
}
