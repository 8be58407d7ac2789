/*
 * Checks the generic EVREVEL cards in a Nibbit fight. Each test starts with NibbitFight.Fight,
 * adds cards with Host.Hand and plays them with Host.Play, which returns the UnplayableReason. It
 * then reads powers, mana, hp, block and piles. Targets are passed as enemy indices. Several tests
 * play Mlcs01 first to take that curse out of the opening hand.
 */
using EVREVEL.Scripts.Cards;
using EVREVEL.Scripts.Powers;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Potions;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.ValueProps;
using MegaCrit.Sts2.Host;

namespace Tests.Evrevel;

public class GenericCardsTests
{
    [Fact]
    public void CurseGainCardAddsMlyqAndFreesOtherYqtxCardsInHand()
    {
        NibbitFight.Fight();
        // Host.Hand returns the added cards in order, so index 0 is the MultiHitAttackCard whose
        // cost is checked afterwards.
        var multiHit = Host.Hand("MultiHitAttackCard", "CurseGainCard")[0];
        Host.Play("CurseGainCard");
        // A cost of 0 on the multi-hit card shows that CurseGainCard freed it.
        Assert.Equal((5, 0), (NibbitFight.Me<Mlyq>(), multiHit.GetEnergyCostWithModifiers()));
    }

    [Fact]
    public void ExhaustCurseCardLocksTheHandNeedsFifteenManaAndPunishesAtTurnEnd()
    {
        NibbitFight.Fight();
        Host.Hand("ExhaustCurseCard", "Mldj");
        // With ExhaustCurseCard in hand, Mldj is blocked by a listener, and the curse itself is
        // not playable at the opening mana.
        Assert.Equal(UnplayableReason.BlockedByListener, Host.Play("Mldj", 1));
        Assert.Equal(UnplayableReason.NotPlayable, Host.Play("ExhaustCurseCard"));
        Host.EndTurn();
        // Expected hp is 46, written as 70 less 15 and less 9, and Mlyq rises to 11.
        Assert.Equal((70 - 15 - 9, 11), (Host.Player.Creature.CurrentHp, NibbitFight.Me<Mlyq>()));
        Assert.Equal((1, 1, 1), (NibbitFight.Me<WeakPower>(), NibbitFight.Me<FrailPower>(), NibbitFight.Me<VulnerablePower>()));
        // The three Mljy may already have been drawn, so the draw pile and hand are summed.
        Assert.Equal(3, NibbitFight.Count<Mljy>(NibbitFight.Piles.DrawPile) + NibbitFight.Count<Mljy>(NibbitFight.Piles.Hand));
    }

    [Fact]
    public void ExhaustCurseCardPlayedSpendsAllManaAndLowersCorruptionTwice()
    {
        NibbitFight.Fight();
        Host.ApplyPower("Mlhddlpower", 1);
        Host.ApplyPower("Mlnl1", 8);
        NibbitFight.SetMana(20);
        var card = Host.Hand("ExhaustCurseCard")[0];
        Assert.Equal(UnplayableReason.None, Host.Play(card));
        // All 20 mana is spent and Mlnl1 drops from 8 to 1.
        Assert.Equal((0, 1), (NibbitFight.Mana, NibbitFight.Me<Mlnl1>()));
        Assert.Contains(card, NibbitFight.Piles.ExhaustPile.Cards);
    }

    [Fact]
    public void FoodTemptationCannotBePlayedAndFadesAtTurnEnd()
    {
        NibbitFight.Fight();
        var card = Host.Hand("FoodTemptation")[0];
        // Masking with Unplayable tests only that flag, whatever other flags are also set.
        Assert.Equal(UnplayableReason.Unplayable, Host.Play(card) & UnplayableReason.Unplayable);
        Host.EndTurn();
        Assert.Contains(card, NibbitFight.Piles.ExhaustPile.Cards);
    }

    [Theory]
    [InlineData(0, 7, 47)]
    [InlineData(2, 9, 49)] // Mlxhtz lowers the 3 spent to 1, as the card shows
    public void ManaHealCardIsRefusedBesideACurseTokenThenSpendsThirtyPercentAndHealsTheRest(int mlxhtz, int mana, int hp)
    {
        NibbitFight.Fight();
        // 30 damage leaves 40 hp. The spend takes 3 of 10 mana and heals by the 7 left, to 47.
        // With Mlxhtz 2 it spends 1 and heals by 9, to 49.
        Host.Damage(30);
        Host.Hand("ManaHealCard");
        NibbitFight.SetMana(10);
        if (mlxhtz > 0) Host.ApplyPower("Mlxhtz", mlxhtz);
        // The card is refused while the Mlcs01 token is in hand; playing Mlcs01 lets it through.
        Assert.Equal(UnplayableReason.NotPlayable, Host.Play("ManaHealCard"));
        Host.Play("Mlcs01");
        Assert.Equal(UnplayableReason.None, Host.Play("ManaHealCard"));
        Assert.Equal((mana, hp), (NibbitFight.Mana, Host.Player.Creature.CurrentHp));
    }

    [Fact]
    public void MultiHitAttackCardHitsFiveTimesStackingMarkAndVigor()
    {
        var enemy = NibbitFight.Fight();
        Host.Hand("MultiHitAttackCard");
        Host.Play("MultiHitAttackCard", 1);
        // After five hits the Nibbit is at 25, with 10 Mlcjxtnlbj and 10 Vigor.
        Assert.Equal((25, 10, 10), (enemy.CurrentHp, enemy.GetPowerAmount<Mlcjxtnlbj>(), enemy.GetPowerAmount<VigorPower>()));
    }

    [Fact]
    public void ReverseCoveredCardSplitsInterceptAndCoveredBetweenYouAndTheTarget()
    {
        var enemy = NibbitFight.Fight();
        Host.Hand("ReverseCoveredCard");
        Host.Play("ReverseCoveredCard", 1);
        var me = Host.Player.Creature;
        // The interceptor is found by who holds InterceptPower, and the other side must then hold
        // CoveredPower.
        var (interceptor, covered) = me.HasPower<InterceptPower>() ? (me, enemy) : (enemy, me);
        Assert.Equal((1, 1, 90), (interceptor.GetPowerAmount<InterceptPower>(), covered.GetPowerAmount<CoveredPower>(), interceptor.GetPowerAmount<Mlmmtz>()));
        Assert.False(covered.HasPower<InterceptPower>() || interceptor.HasPower<CoveredPower>());
    }

    [Fact]
    public async Task ShivThrowCardCutsThroughBlockAndCashesOutBleed()
    {
        var enemy = NibbitFight.Fight();
        await CreatureCmd.GainBlock(enemy, 10, ValueProp.Unpowered, null);
        Host.ApplyPower("Mllxnl", 3, 1);
        Host.Hand("ShivThrowCard");
        Host.Play("ShivThrowCard", 1);
        // Hp drops to 2 while the 10 block stays untouched, and the target's 3 Mllxnl is used up
        // to 0.
        Assert.Equal((2, 10, 0), (enemy.CurrentHp, enemy.Block, enemy.GetPowerAmount<Mllxnl>()));
    }

    [Fact]
    public void MlnsxxBlocksAndDoublesItsMlszxxWithoutMlfzjn()
    {
        NibbitFight.Fight();
        Host.Play("Mlcs01");
        Host.Hand("Mlnsxx");
        Host.Play("Mlnsxx");
        // Block 5 and Mlszxx 6 after Mlnsxx.
        Assert.Equal((5, 6), (Host.Player.Creature.Block, NibbitFight.Me<Mlszxx>()));
    }

    [Fact]
    public async Task MlfcIsRefusedWithTheSlotsFullLineWhenTheBeltIsFull()
    {
        NibbitFight.Fight();
        // Fills every potion slot so Mlfc has nowhere to put its potion.
        for (var i = 0; i < Host.Player.MaxPotionCount; i++)
            await PotionCmd.TryToProcure(ModelDb.Get<RegenPotion>(), Host.Player);
        Host.Hand("Mlfc");
        var reason = Host.Play("Mlfc");
        Assert.True(reason.HasFlag((UnplayableReason)128));
        // The refusal carries a dialogue line whose key names the full belt.
        Assert.Equal("EVREVEL_POTION_SLOTS_FULL", reason.GetPlayerDialogueLine().Key);
    }
}
