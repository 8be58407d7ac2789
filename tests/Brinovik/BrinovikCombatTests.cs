/*
 * Plays Brinovik fights against a Nibbit through the host driver. It checks what basic cards do to
 * enemy HP, block and hand, and how the Lust_God relic turns damage taken into exhausted cards,
 * max HP changes and death.
 */
using Brinovik.BrinovikCode.Cards.Token;
using Brinovik.BrinovikCode.Relic;
using MegaCrit.Sts2.Host;

namespace Tests;

public class BrinovikCombatTests
{
    [Fact]
    public void BasicCardsHitBlockAndAddFoxFire()
    {
        Host.StartRun("BrinovikCharacter");
        var enemy = Host.Fight("Nibbit").Enemies[0];
        Host.Hand("BrinovikAttack", "BrinovikBlock", "Exorcism_Operation_Fox_Fire");
        Host.Play("BrinovikAttack", 1);
        // The Nibbit starts at 30, so the attack on target 1 dealt 6. The Fox Fire card below
        // takes it from 24 to 14, 10 more.
        Assert.Equal(24, enemy.CurrentHp);
        Host.Play("BrinovikBlock");
        Assert.Equal(5, Host.Player.Creature.Block);
        Host.Play("Exorcism_Operation_Fox_Fire", 1);
        Assert.Equal(14, enemy.CurrentHp);
        Assert.Contains(Host.Player.PlayerCombatState!.Hand.Cards, c => c is Fox_Fire);
    }

    [Fact]
    public void LustGodTurnsDamageAndPlaysIntoExhaustedCardsAndMaxHp()
    {
        var player = Host.StartRun("BrinovikCharacter");
        Host.Fight("Nibbit");
        var creature = player.Creature;
        var lustGod = (Lust_God)player.Relics[0];
        Host.Damage(12);
        // Taking 12 puts two cards in the exhaust pile and leaves current and max HP both at 9,
        // two below the starting 11.
        Assert.Equal(2, player.PlayerCombatState!.ExhaustPile.Cards.Count);
        Assert.Equal((9, 9, 2), (creature.CurrentHp, creature.MaxHp, lustGod.DisplayAmount));
        Host.Hand("BrinovikBlock");
        Host.Play("BrinovikBlock");
        Assert.Equal((3, 9), (player.PlayerCombatState.ExhaustPile.Cards.Count, creature.MaxHp));
        Host.Damage(100, 1);
        // Once the Nibbit dies, HP and max HP are back at 11.
        Assert.Equal((11, 11), (creature.CurrentHp, creature.MaxHp));

        Host.StartRun("BrinovikCharacter");
        Host.Fight("Nibbit");
        Host.Damage(50);
        Host.EndTurn();
        // The death is only checked after the turn ends.
        Assert.True(Host.Player.Creature.IsDead);
    }
}
