/*
 * Checks Brinovik's setup. Loading mods registers its config and its Harmony patches on the heal,
 * set-HP and Regen Potion methods, and a new run gets the basic deck, the Lust_God relic and HP
 * that matches the deck.
 */
using BaseLib.Config;
using Brinovik.Brinovik;
using Brinovik.BrinovikCode;
using Brinovik.BrinovikCode.Config;
using Brinovik.BrinovikCode.Relic;
using HarmonyLib;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Models.Potions;
using MegaCrit.Sts2.Host;

namespace Tests;

public class BrinovikStartTests
{
    [Fact]
    public void InitializeRegistersTheConfigAndAppliesThePatches()
    {
        Host.LoadMods();
        Assert.IsType<BrinovikConfig>(ModConfigRegistry.Get(MainFile.ModId));
        // The mod id must be among each method's patch owners, which shows that the mod's Harmony
        // instance patched it.
        foreach (var target in new[] { AccessTools.Method(typeof(CreatureCmd), "Heal"),
                     AccessTools.Method(typeof(CreatureCmd), "SetCurrentHp"), AccessTools.Method(typeof(RegenPotion), "OnUse") })
            Assert.Contains(MainFile.ModId, Harmony.GetPatchInfo(target)!.Owners);
    }

    [Fact]
    public void RunStartsWithTheBasicDeckLustGodAndHpOfDeckPlusOne()
    {
        var player = Host.StartRun("BrinovikCharacter");
        Assert.Equal("BrinovikAttack*5 BrinovikBlock*4 Exorcism_Operation_Fox_Fire*1",
            string.Join(' ', player.Deck.Cards.GroupBy(c => c.GetType().Name).Select(g => $"{g.Key}*{g.Count()}")));
        Assert.IsType<Lust_God>(Assert.Single(player.Relics));
        // The deck is 5 + 4 + 1 = 10 cards, so deck plus one gives 11 for both current and max HP.
        Assert.Equal((11, 11), (player.Creature.CurrentHp, player.Creature.MaxHp));
        Assert.Same(player, BrinovikOutCombatManager.CurrentPlayer);
    }
}
