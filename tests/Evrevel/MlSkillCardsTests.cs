/*
 * Plays each Evrevel skill card from an emptied hand in a fresh fight and checks the exact numbers
 * it leaves: mana, block, powers on the player and enemies, HP, gold, energy, potions and pile
 * contents. EmptyHand.Fight takes a number before each test, and EmptyHand.Mana is read
 * afterwards. Host.Choose is called before the play it answers. Tuples let one Assert.Equal check
 * several results at once.
 */
using EVREVEL.Scripts.Cards;
using EVREVEL.Scripts.Potions;
using EVREVEL.Scripts.Powers;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Host;

namespace Tests.Evrevel;

public class MlSkillCardsTests
{
    [Fact]
    public void MlmlbfTurnsManaIntoStrengthAndRecordsIt()
    {
        EmptyHand.Fight(5);
        EmptyHand.Put(PileType.Hand, "Mlmlbf");
        Host.Play("Mlmlbf");
        // The 5 Strength on the player matches the TotalStrength recorded on the single Mlmlbfbnl
        // stack.
        Assert.Equal((5, 1, 5, 5), (EmptyHand.Me.Amount<StrengthPower>(), EmptyHand.Me.Amount<Mlmlbfbnl>(), EmptyHand.Me.GetPower<Mlmlbfbnl>()!.TotalStrength, EmptyHand.Mana));
    }

    [Fact]
    public void MlmllbDropsBlockForMlmllbnl()
    {
        EmptyHand.Fight(0);
        EmptyHand.Block(EmptyHand.Me, 10);
        EmptyHand.Put(PileType.Hand, "Mlmllb");
        Host.Play("Mlmllb");
        Assert.Equal((0, 1, "Mlmllb"), (EmptyHand.Me.Block, EmptyHand.Me.Amount<Mlmllbnl>(), EmptyHand.Pile(PileType.Exhaust)));
    }

    [Fact]
    public void MlpzBlocksTheTargetsIntendedAttack()
    {
        EmptyHand.Fight(2);
        Host.ApplyPower("StrengthPower", 2, 1);
        EmptyHand.Put(PileType.Hand, "Mlpz");
        // Enemy 1 gets 2 Strength first, so the 8 block asserted below is its intended attack with
        // that Strength counted.
        Host.Play("Mlpz", 1);
        Assert.Equal((8, 0), (EmptyHand.Me.Block, EmptyHand.Mana));
    }

    [Fact]
    public void MlqygrAutoPlaysTheMltxAttacksOfTheDiscardPile()
    {
        EmptyHand.Fight(5);
        EmptyHand.Put(PileType.Discard, "Mlsj", "Mldj");
        EmptyHand.Put(PileType.Hand, "Mlqygr");
        Host.Play("Mlqygr");
        // The enemy is left at 12 HP after both discard-pile attacks are played. The discard pile
        // then reads Mldj, Mlsj, then Mlqygr itself.
        Assert.Equal((12, 0, 0), (EmptyHand.Enemy().CurrentHp, EmptyHand.Me.Amount<Mlxhtz>(), EmptyHand.Mana));
        Assert.Equal("Mldj Mlsj Mlqygr", EmptyHand.Pile(PileType.Discard));
    }

    [Fact]
    public void MlsjtzGivesMlewhhOnlyToEvrevel()
    {
        EmptyHand.Fight(7);
        // Upgrade acts on the first card that Put returns, so the exhaust pile later shows it as
        // Mlsjtz+.
        CardCmd.Upgrade(EmptyHand.Put(PileType.Hand, "Mlsjtz")[0]);
        Host.Play("Mlsjtz");
        Assert.Equal((3, 0, "Mlsjtz+"), (EmptyHand.Me.Amount<Mlewhh>(), EmptyHand.Mana, EmptyHand.Pile(PileType.Exhaust)));
        // A second run as Ironclad checks that the same card is NotPlayable for another character.
        Host.StartRun("Ironclad");
        Host.Fight("Nibbit");
        Host.Hand("Mlsjtz");
        Assert.True(Host.Play("Mlsjtz").HasFlag(UnplayableReason.NotPlayable));
    }

    [Fact]
    public void MlsmgtGivesManaPerTenthLostAndHealsAtThirtyPercent()
    {
        EmptyHand.Fight(0);
        Host.SetHp(20);
        EmptyHand.Put(PileType.Hand, "Mlsmgt");
        Host.Play("Mlsmgt");
        Assert.Equal((7, 27), (EmptyHand.Mana, EmptyHand.Me.CurrentHp));
    }

    [Fact]
    public void MlsqjcTurnsTheTargetsBlockIntoMlmdAndAddsVulnerable()
    {
        EmptyHand.Fight(0);
        EmptyHand.Block(EmptyHand.Enemy(), 12);
        EmptyHand.Put(PileType.Hand, "Mlsqjc");
        Host.Play("Mlsqjc", 1);
        // All 12 enemy block becomes 12 Mlmd, and 2 Vulnerable is added.
        Assert.Equal((0, 12, 2), (EmptyHand.Enemy().Block, EmptyHand.Enemy().Amount<Mlmd>(), EmptyHand.Enemy().Amount<VulnerablePower>()));
    }

    [Fact]
    public void MlxqjhDrainsMoreWithMlmd()
    {
        EmptyHand.Fight(0);
        Host.SetHp(50);
        Host.ApplyPower("Mlmd", 5, 1);
        EmptyHand.Put(PileType.Hand, "Mlxqjh");
        Host.Play("Mlxqjh", 1);
        // With 5 Mlmd on enemy 1 and the player at 50 HP, the play leaves the enemy at 15 HP with
        // no Mlmd, and the player at 65, a gain of 15.
        Assert.Equal((15, 0, 65), (EmptyHand.Enemy().CurrentHp, EmptyHand.Enemy().Amount<Mlmd>(), EmptyHand.Me.CurrentHp));
    }

    [Fact]
    public void MlycLowersManaCostsAndIsBlockedByMlcfInHand()
    {
        EmptyHand.Fight(1);
        EmptyHand.Put(PileType.Hand, "Mlyc", "Mlsj", "Mlcs01");
        // Mlyc is NotPlayable while Mlcs01 is in hand. Removing the last hand card, the Mlcs01 put
        // third, makes it playable.
        Assert.Equal(UnplayableReason.NotPlayable, Host.Play("Mlyc"));
        CardPileCmd.RemoveFromCombat(Host.Player.PlayerCombatState!.Hand.Cards.Last()).Wait();
        Host.Play("Mlyc");
        // After Mlyc, Mlsj must play with no unplayable reason, leaving 1 Mlxhtz and 0 mana.
        Assert.Equal(UnplayableReason.None, Host.Play("Mlsj", 1));
        Assert.Equal((1, 0), (EmptyHand.Me.Amount<Mlxhtz>(), EmptyHand.Mana));
    }

    [Fact]
    public void MlydAppliesMlyqMlmdPerMlcfCard()
    {
        EmptyHand.Fight(0, "Nibbit", "Nibbit");
        Host.ApplyPower("Mlyq", 4);
        EmptyHand.Put(PileType.Hand, "Mlyd", "Mlcs01");
        EmptyHand.Put(PileType.Draw, "Mlcs01");
        Host.Play("Mlyd");
        // Two Mlcs01 cards, one in hand and one in the draw pile, times 4 Mlyq give 8 Mlmd on each
        // of both enemies.
        Assert.Equal((8, 8), (EmptyHand.Enemy(1).Amount<Mlmd>(), EmptyHand.Enemy(2).Amount<Mlmd>()));
    }

    [Fact]
    public void MlyjgyWeakensEveryEnemyAndPaysGoldPerEnemy()
    {
        var player = EmptyHand.Fight(0, "Nibbit", "Nibbit", "Nibbit");
        EmptyHand.Put(PileType.Hand, "Mlyjgy");
        Host.Play("Mlyjgy");
        Assert.All(Host.Combat.Enemies, e => Assert.Equal((2, 4), (e.Amount<WeakPower>(), e.Amount<Mlmd>())));
        // Each of the three Nibbits gets 2 Weak and 4 Mlmd, and 45 is the player's gold total
        // afterwards.
        Assert.Equal(45, player.Gold);
    }

    [Fact]
    public void MlyszdExhaustsMlcfCardsForMlyqAndAPotion()
    {
        var player = EmptyHand.Fight(0);
        EmptyHand.Put(PileType.Hand, "Mlyszd", "Mlcs01");
        EmptyHand.Put(PileType.Discard, "Mlcs01");
        Host.Play("Mlyszd");
        // Both Mlcs01 cards, from hand and from the discard pile, end in the exhaust pile, along
        // with 3 Mlyq and exactly one Mlmy potion.
        Assert.Equal((3, 2), (EmptyHand.Me.Amount<Mlyq>(), Host.Player.PlayerCombatState!.ExhaustPile.Cards.Count(c => c is Mlcs01)));
        Assert.IsType<Mlmy>(Assert.Single(player.Potions));
    }

    [Fact]
    public void MlywbfGivesEnergyMlyqAndAYqtxCardFromTheDrawPile()
    {
        EmptyHand.Fight(0);
        EmptyHand.Put(PileType.Draw, "Mlxj");
        EmptyHand.Put(PileType.Hand, "Mlywbf");
        // The choice is queued before the play that asks for it. Afterwards Mlxj is the only card
        // in hand, with 6 energy and 5 Mlyq.
        Host.Choose(1);
        Host.Play("Mlywbf");
        Assert.Equal((6, 5, "Mlxj"), (Host.Player.PlayerCombatState!.Energy, EmptyHand.Me.Amount<Mlyq>(), EmptyHand.Pile(PileType.Hand)));
    }

    [Fact]
    public void MlzbacRaisesMlyqToSixAndLowersMlmmtzToFifty()
    {
        EmptyHand.Fight(0);
        Host.ApplyPower("Mlyq", 5);
        Host.ApplyPower("Mlmmtz", 70);
        EmptyHand.Put(PileType.Hand, "Mlzbac");
        Host.Play("Mlzbac");
        Assert.Equal((6, 50), (EmptyHand.Me.Amount<Mlyq>(), EmptyHand.Me.Amount<Mlmmtz>()));
    }

    [Fact]
    public void MlnsRemovesMlyqFirstAndGivesTheRestAsMana()
    {
        EmptyHand.Fight(0);
        Host.ApplyPower("Mlyq", 3);
        EmptyHand.Put(PileType.Hand, "Mlns");
        Host.Play("Mlns");
        // All 3 Mlyq are removed, and the play ends with 1 mana.
        Assert.Equal((0, 1), (EmptyHand.Me.Amount<Mlyq>(), EmptyHand.Mana));
    }
}
