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

public class CardsPart1GenericTests
{
    [Fact]
    public void CurseGainCardAddsMlyqAndFreesOtherYqtxCardsInHand()
    {
        Part1.Fight();
        var multiHit = Host.Hand("MultiHitAttackCard", "CurseGainCard")[0];
        Host.Play("CurseGainCard");
        Assert.Equal((5, 0), (Part1.Me<Mlyq>(), multiHit.GetEnergyCostWithModifiers()));
    }

    [Fact]
    public void ExhaustCurseCardLocksTheHandNeedsFifteenManaAndPunishesAtTurnEnd()
    {
        Part1.Fight();
        Host.Hand("ExhaustCurseCard", "Mldj");
        Assert.Equal(UnplayableReason.BlockedByListener, Host.Play("Mldj", 1));
        Assert.Equal(UnplayableReason.NotPlayable, Host.Play("ExhaustCurseCard"));
        Host.EndTurn();
        Assert.Equal((70 - 15 - 9, 11), (Host.Player.Creature.CurrentHp, Part1.Me<Mlyq>()));
        Assert.Equal((1, 1, 1), (Part1.Me<WeakPower>(), Part1.Me<FrailPower>(), Part1.Me<VulnerablePower>()));
        Assert.Equal(3, Part1.Count<Mljy>(Part1.Piles.DrawPile) + Part1.Count<Mljy>(Part1.Piles.Hand));
    }

    [Fact]
    public void ExhaustCurseCardPlayedSpendsAllManaAndLowersCorruptionTwice()
    {
        Part1.Fight();
        Host.ApplyPower("Mlhddlpower", 1);
        Host.ApplyPower("Mlnl1", 8);
        Part1.SetMana(20);
        var card = Host.Hand("ExhaustCurseCard")[0];
        Assert.Equal(UnplayableReason.None, Host.Play(card));
        Assert.Equal((0, 1), (Part1.Mana, Part1.Me<Mlnl1>()));
        Assert.Contains(card, Part1.Piles.ExhaustPile.Cards);
    }

    [Fact]
    public void FoodTemptationCannotBePlayedAndFadesAtTurnEnd()
    {
        Part1.Fight();
        var card = Host.Hand("FoodTemptation")[0];
        Assert.Equal(UnplayableReason.Unplayable, Host.Play(card) & UnplayableReason.Unplayable);
        Host.EndTurn();
        Assert.Contains(card, Part1.Piles.ExhaustPile.Cards);
    }

    [Theory]
    [InlineData(0, 7, 47)]
    [InlineData(2, 9, 49)] // Mlxhtz lowers the 3 spent to 1, as the card shows
    public void ManaHealCardIsRefusedBesideACurseTokenThenSpendsThirtyPercentAndHealsTheRest(int mlxhtz, int mana, int hp)
    {
        Part1.Fight();
        Host.Damage(30);
        Host.Hand("ManaHealCard");
        Part1.SetMana(10);
        if (mlxhtz > 0) Host.ApplyPower("Mlxhtz", mlxhtz);
        Assert.Equal(UnplayableReason.NotPlayable, Host.Play("ManaHealCard"));
        Host.Play("Mlcs01");
        Assert.Equal(UnplayableReason.None, Host.Play("ManaHealCard"));
        Assert.Equal((mana, hp), (Part1.Mana, Host.Player.Creature.CurrentHp));
    }

    [Fact]
    public void MultiHitAttackCardHitsFiveTimesStackingMarkAndVigor()
    {
        var enemy = Part1.Fight();
        Host.Hand("MultiHitAttackCard");
        Host.Play("MultiHitAttackCard", 1);
        Assert.Equal((25, 10, 10), (enemy.CurrentHp, enemy.GetPowerAmount<Mlcjxtnlbj>(), enemy.GetPowerAmount<VigorPower>()));
    }

    [Fact]
    public void ReverseCoveredCardSplitsInterceptAndCoveredBetweenYouAndTheTarget()
    {
        var enemy = Part1.Fight();
        Host.Hand("ReverseCoveredCard");
        Host.Play("ReverseCoveredCard", 1);
        var me = Host.Player.Creature;
        var (interceptor, covered) = me.HasPower<InterceptPower>() ? (me, enemy) : (enemy, me);
        Assert.Equal((1, 1, 90), (interceptor.GetPowerAmount<InterceptPower>(), covered.GetPowerAmount<CoveredPower>(), interceptor.GetPowerAmount<Mlmmtz>()));
        Assert.False(covered.HasPower<InterceptPower>() || interceptor.HasPower<CoveredPower>());
    }

    [Fact]
    public async Task ShivThrowCardCutsThroughBlockAndCashesOutBleed()
    {
        var enemy = Part1.Fight();
        await CreatureCmd.GainBlock(enemy, 10, ValueProp.Unpowered, null);
        Host.ApplyPower("Mllxnl", 3, 1);
        Host.Hand("ShivThrowCard");
        Host.Play("ShivThrowCard", 1);
        Assert.Equal((2, 10, 0), (enemy.CurrentHp, enemy.Block, enemy.GetPowerAmount<Mllxnl>()));
    }

    [Fact]
    public void MlnsxxBlocksAndDoublesItsMlszxxWithoutMlfzjn()
    {
        Part1.Fight();
        Host.Play("Mlcs01");
        Host.Hand("Mlnsxx");
        Host.Play("Mlnsxx");
        Assert.Equal((5, 6), (Host.Player.Creature.Block, Part1.Me<Mlszxx>()));
    }

    [Fact]
    public async Task MlfcIsRefusedWithTheSlotsFullLineWhenTheBeltIsFull()
    {
        Part1.Fight();
        for (var i = 0; i < Host.Player.MaxPotionCount; i++)
            await PotionCmd.TryToProcure(ModelDb.Get<RegenPotion>(), Host.Player);
        Host.Hand("Mlfc");
        var reason = Host.Play("Mlfc");
        Assert.True(reason.HasFlag((UnplayableReason)128));
        Assert.Equal("EVREVEL_POTION_SLOTS_FULL", reason.GetPlayerDialogueLine().Key);
    }
}
