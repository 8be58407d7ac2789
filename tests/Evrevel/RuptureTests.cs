/*
 * Builds a Nibbit fight in which the enemy's attack has been cut by -3 Strength, then plays Cscrzs
 * to trigger rupture. Each test checks which cards rupture exhausts and how far the enemy's max HP
 * drops. DisarmedFight copies the draw pile before the play, so exhausted cards can be matched
 * against their original positions. Exhausted leaves out Cscrzs itself. Answers to prompts are
 * queued with Host.Choose before the play that uses them.
 */
using EVREVEL.Scripts.Cards;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Host;

namespace Tests.Evrevel;

/// <summary>Rupture (RuptureHelper), triggered by Cscrzs on an enemy whose attack intent comes to 0.</summary>
public class RuptureTests
{
    private static (Creature enemy, List<CardModel> draw) DisarmedFight()
    {
        var enemy = NibbitFight.Fight();
        Host.ApplyPower("StrengthPower", -3, 1);
        Host.Hand("Cscrzs");
        return (enemy, NibbitFight.Piles.DrawPile.Cards.ToList());
    }

    private static List<CardModel> Exhausted() => NibbitFight.Piles.ExhaustPile.Cards.Where(c => c is not Cscrzs).ToList();

    [Fact]
    public void RandomRuptureExhaustsFromTheDrawPileThenCutsEveryEnemysMaxHp()
    {
        var (enemy, draw) = DisarmedFight();
        Host.Play("Cscrzs", 1);
        var gone = Exhausted();
        Assert.Equal(3, gone.Count);
        Assert.All(gone, c => Assert.Contains(c, draw));
        // The enemy's max HP lands between 20 and 25, and current HP is brought down to match it.
        Assert.InRange(enemy.MaxHp, 20, 25);
        Assert.Equal(enemy.MaxHp, enemy.CurrentHp);
    }

    [Fact]
    public void CsjyzgpowerLetsThePlayerSpareACardType()
    {
        DisarmedFight();
        Host.ApplyPower("Csjyzgpower", 1);
        // The queued answer goes to Csjyzgpower's prompt. The test then requires that none of the
        // three exhausted cards is a Skill.
        Host.Choose(1);
        Host.Play("Cscrzs", 1);
        Assert.Equal("Mlgjp Mljnp Mlnlp", string.Join(" ", PlayerChoices.LastOptions));
        var gone = Exhausted();
        Assert.Equal(3, gone.Count);
        Assert.All(gone, c => Assert.NotEqual(CardType.Skill, c.Type));
    }

    [Fact]
    public void CsbhkzDirectsRuptureThroughPileFoldersAndPickedCards()
    {
        var (enemy, draw) = DisarmedFight();
        Host.ObtainRelic("Csbhkz");
        var hand = NibbitFight.Piles.Hand.Cards.ToList();
        // The queued answers are: folder 1, then cards 0 and 1, then folder 0, then card 2. The
        // result is hand[0], hand[1] and draw[2], so folder 1 is the hand and folder 0 is the draw
        // pile.
        Host.Choose(1);
        Host.Choose(0, 1);
        Host.Choose(0);
        Host.Choose(2);
        Host.Play("Cscrzs", 1);
        Assert.Equal<CardModel>([hand[0], hand[1], draw[2]], Exhausted());
        Assert.InRange(enemy.MaxHp, 20, 25);
    }

    [Fact]
    public async Task RuptureKillsAnEnemyWhoseMaxHpWouldReachZero()
    {
        var (enemy, _) = DisarmedFight();
        // With max HP set to 5, rupture's cut takes it to zero, the enemy dies, and the combat's
        // last outcome reads true.
        await CreatureCmd.SetMaxHp(enemy, 5);
        Host.Play("Cscrzs", 1);
        Assert.True(enemy.IsDead);
        Assert.True(CombatManager.Instance.LastOutcome);
    }
}
