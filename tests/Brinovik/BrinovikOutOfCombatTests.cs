/*
 * Checks what the Brinovik mod does outside a fight. Healing and HP raises queue card rewards that
 * are granted on entering the next room, damage removes deck cards, a Regen Potion used in a fight
 * adds a card reward, and the animation helper switches sprites. Rewards are counted from an index
 * taken after a settling shop visit. The sprite tests put a bare combat room into the static
 * NCombatRoom.Instance, and each clears it in a finally block so later tests do not see it.
 */
using Brinovik.BrinovikCode;
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Rewards;
using MegaCrit.Sts2.Host;

namespace Tests;

public class BrinovikOutOfCombatTests
{
    /// <summary>A fresh run, with whatever an earlier run left pending settled (entering a non-combat room does it).</summary>
    private static int StartSettled()
    {
        Host.StartRun("BrinovikCharacter");
        Host.Shop();
        return Host.Run.PendingRewards.Count;
    }

    /// <summary>
    /// Skips the first before entries and counts only the card rewards queued after them.
    /// </summary>
    private static int CardRewardsSince(int before) => Host.Run.PendingRewards.Skip(before).OfType<CardReward>().Count();

    [Fact]
    public void HealsOutOfCombatQueueACardRewardPer15SettledOnTheNextRoom()
    {
        var before = StartSettled();
        Host.Heal(30);
        Assert.Equal(0, CardRewardsSince(before));
        // Healing 30 queues nothing until a room is entered. The shop visit then adds 30 / 15 = 2
        // card rewards.
        Host.Shop();
        Assert.Equal(2, CardRewardsSince(before));
    }

    [Fact]
    public void RaisingHpOutOfCombatCountsAsHealingAndHpZeroPlaysDeath()
    {
        var before = StartSettled();
        Await(CreatureCmd.SetMaxHp(Host.Player.Creature, 40));
        Host.SetHp(1);
        // Going from 1 to 31 HP is a rise of 30, which yields the same 2 rewards as a heal of 30.
        Host.SetHp(31);
        Host.Shop();
        Assert.Equal(2, CardRewardsSince(before));

        var sprites = ShowVisuals();
        try
        {
            // HP 0 must hide the idle sprite and show the one named "death", with that exact
            // casing.
            Host.SetHp(0);
            Assert.True(sprites["death"].Visible);
            Assert.False(sprites["Idle"].Visible);
        }
        finally { NCombatRoom.Instance = null; }
    }

    [Fact]
    public void RegenPotionInAFightGivesAnExtraCardRewardAfterVictory()
    {
        StartSettled();
        Host.Fight("Nibbit");
        var before = Host.Run.PendingRewards.Count;
        Assert.True(Host.UsePotion("RegenPotion"));
        Assert.True(BrinovikOutCombatManager.WasRegenPotionUsed);
        // The 1 targets the Nibbit, as in Play, so the fight is won here.
        Host.Damage(100, 1);
        // Victory yields two card rewards, and the potion flag is reset afterwards.
        Assert.Equal(2, CardRewardsSince(before));
        Assert.False(BrinovikOutCombatManager.WasRegenPotionUsed);
    }

    [Fact]
    public void DamageOutOfCombatRemovesADeckCardPer10()
    {
        Host.StartRun("BrinovikCharacter");
        Host.Damage(20);
        // Damage 20 removes two of the ten starting cards. HP and max HP become 9: the eight cards
        // left plus one.
        Assert.Equal(8, Host.Player.Deck.Cards.Count);
        Assert.Equal((9, 9), (Host.Player.Creature.CurrentHp, Host.Player.Creature.MaxHp));
    }

    [Fact]
    public void AnimHelperSwitchesSpritesAndReturnsWithoutARoom()
    {
        var creature = Host.StartRun("BrinovikCharacter").Creature;
        // Runs before any combat room exists, so it has to complete without sprites.
        Await(BrinovikAnimHelper.PlayAttackAsync(creature));
        var sprites = ShowVisuals();
        try
        {
            Await(BrinovikAnimHelper.PlayAttackAsync(creature));
            Assert.Equal((false, true, "Attack"), (sprites["Idle"].Visible, sprites["Attack"].Visible, sprites["Attack"].Animation));
            BrinovikAnimHelper.SwitchToIdle();
            Assert.Equal((true, false), (sprites["Idle"].Visible, sprites["Attack"].Visible));
        }
        finally { NCombatRoom.Instance = null; }
    }

    private static void Await(Task task) => task.GetAwaiter().GetResult();

    /// <summary>A combat room whose "Visuals" node holds the character's sprites, idle showing.</summary>
    private static Dictionary<string, AnimatedSprite2D> ShowVisuals()
    {
        var visuals = new Node2D { Name = "Visuals" };
        var sprites = new[] { "Idle", "Attack", "Magic", "Hit", "death" }
            .ToDictionary(n => n, n => new AnimatedSprite2D { Name = n, Visible = n == "Idle" });
        foreach (var sprite in sprites.Values) visuals.AddChild(sprite);
        var room = new NCombatRoom();
        room.AddChild(visuals);
        NCombatRoom.Instance = room;
        return sprites;
    }
}
