/*
 * Tracks which epochs a profile obtains across runs and what they unlock. Obtained sorts the epoch
 * ids so they can be compared as an ordered list. Unlocked looks up a model by name through the
 * host and asks the current UnlockState about it. Both tests start from a new UnlockState and
 * replace it again in finally.
 */
using EVREVEL.Scripts.Cards;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Unlocks;
using MegaCrit.Sts2.Host;

namespace Tests.Evrevel;

public class TimelineTests
{
    private static IEnumerable<string> Obtained => UnlockState.Current.ObtainedEpochs.Order();

    private static bool Unlocked(string name) => UnlockState.Current.IsUnlocked(Host.Model<AbstractModel>(name));

    [Fact]
    public void RunOutcomesObtainTheirEpochsWhichUnlockTheirCardsAndRelics()
    {
        UnlockState.Current = new UnlockState();
        try
        {
            Host.StartRun("EvrevelCharacter");
            Host.Fight("Nibbit");
            Host.Damage(999);
            // Winning a fight grants only the card epoch, which unlocks none of EvrevelCharacter,
            // Mlhb or Mldj.
            Assert.Equal(["EVREVEL_CARD_EPOCH"], Obtained);
            Assert.False(Unlocked("EvrevelCharacter") || Unlocked("Mlhb") || Unlocked("Mldj"));
            Host.StartRun("Ironclad");
            Host.EndRun(false);
            // Losing an Ironclad run grants the character epoch. That unlocks EvrevelCharacter,
            // Mlhb, Mldj and Mlgyez, but not the victory rewards.
            Assert.True(Unlocked("EvrevelCharacter") && Unlocked("Mlhb") && Unlocked("Mldj") && Unlocked("Mlgyez"));
            Assert.False(Unlocked("Cscspy") || Unlocked("Mlcj") || Unlocked("Mlrhj") || Unlocked("Mljw") || Unlocked("Cssysz"));
            Host.StartRun("EvrevelCharacter");
            Host.EndRun(true);
            Assert.Contains("ascension shown for EvrevelCharacter", Host.DescribeUnlocks());
            // A win at ascension 0 unlocks Cscspy and the ascension display. Cscsyj waits for the
            // ascension-1 win.
            Assert.True(Unlocked("Cscspy") && !Unlocked("Cscsyj"));
            Host.StartRun("EvrevelCharacter", ascension: 1);
            Host.EndRun(true);
            Assert.Equal(["EVREVEL_ASCENSION_ONE_EPOCH", "EVREVEL_CARD_EPOCH", "EVREVEL_CHARACTER_EPOCH", "EVREVEL_VICTORY_EPOCH"], Obtained);
            Assert.True(Unlocked("Cscsyj"));
        }
        finally { UnlockState.Current = new UnlockState(); }
    }

    [Fact]
    public void EliteAndBossMilestonesCountTheProfilesFightsWonOverRuns()
    {
        UnlockState.Current = new UnlockState();
        try
        {
            // Two runs of 8+7 and 7+7 fights add up to 15 elite and 14 boss wins. The elite epoch
            // appears only after these runs end, and 14 boss wins do not grant the boss epoch.
            foreach (var (elites, bosses) in new[] { (8, 7), (7, 7) })
            {
                Host.StartRun("EvrevelCharacter");
                for (var i = 0; i < elites + bosses; i++)
                {
                    Host.Fight(i < elites ? "Elite" : "Boss", "Nibbit");
                    Host.Damage(999, 1);
                }
                // No milestone epoch is granted while the run is still in progress.
                Assert.DoesNotContain("EVREVEL_ELITE_MILESTONE_EPOCH", Obtained);
                Host.EndRun(false);
                Host.EndRun(false);
            }
            Assert.Contains("EVREVEL_ELITE_MILESTONE_EPOCH", Obtained);
            Assert.DoesNotContain("EVREVEL_BOSS_MILESTONE_EPOCH", Obtained);
            // After a new profile, one boss win does not grant the boss epoch, so the counts from
            // the earlier profile are not carried over.
            UnlockState.Current = new UnlockState();
            Host.StartRun("EvrevelCharacter");
            Host.Fight("Boss", "Nibbit");
            Host.Damage(999, 1);
            Host.EndRun(false);
            Assert.DoesNotContain("EVREVEL_BOSS_MILESTONE_EPOCH", Obtained);
        }
        finally { UnlockState.Current = new UnlockState(); }
    }
}
