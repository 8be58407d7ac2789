/*
 * Checks the Evrevel UI in the host's Godot scene: the top-bar CG gallery, the mana label handler,
 * the mana wheel and cost badges added to the energy counter and hand, and how animation triggers
 * resolve to sprite clips. Nodes are found by path under the screen that Host.ShowUi returns.
 */
using EVREVEL.Scripts;
using EVREVEL.Scripts.UI;
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Nodes.Screens.Map;
using MegaCrit.Sts2.Host;
using STS2RitsuLib.Combat.SecondaryResources;

namespace Tests.Evrevel;

public class UiTests
{
    private static string Caption(Node tile) => tile.GetNode<Label>("Label").Text;

    [Fact]
    public void TheTopBarButtonTogglesTheGalleryBuiltFromTheStoredCgs()
    {
        Host.StartRun("Ironclad");
        // For an Ironclad run, clicking cgreview returns false.
        Assert.False(Host.ClickTopBar("cgreview"));
        Host.StartRun("EvrevelCharacter");
        Host.Fight("Nibbit");
        Host.Damage(100, 1);
        Assert.True(Host.ClickTopBar("cgreview") && NCgGalleryScreen.IsOpen);
        var panel = NMapScreen.Instance!.GetNode<Node>("NCgGalleryScreen/Panel");
        var battle = panel.GetNode<GridContainer>("GridContainer").GetChildren().ToList();
        var events = panel.GetNode<GridContainer>("GridContainer2").GetChildren().ToList();
        // After one fight the gallery shows 30 battle tiles and 10 event tiles. Only the first
        // battle tile is captioned #1, and the others show a lock.
        Assert.Equal((30, 10), (battle.Count, events.Count));
        Assert.Equal(("#1", "🔒", "🔒"), (Caption(battle[0]), Caption(battle[1]), Caption(events[0])));
        // The sibling Panel2 is hidden when the gallery first opens.
        Assert.False(panel.GetParent().GetNode<Panel>("Panel2").Visible);
        // A second click closes the gallery and removes its node from the map screen.
        Assert.True(Host.ClickTopBar("cgreview"));
        Assert.False(NCgGalleryScreen.IsOpen);
        Assert.Null(NMapScreen.Instance.GetNodeOrNull<Node>("NCgGalleryScreen"));
    }

    [Fact]
    public void TheManaDisplayFollowsTheLocalPlayersMana()
    {
        Host.StartRun("EvrevelCharacter");
        Host.Fight("Nibbit");
        var wheel = new Control();
        var label = new Label { Name = "ManaLabel" };
        var handler = new ManaDisplayHandler();
        wheel.AddChild(label);
        wheel.AddChild(handler);
        // The handler gets its label before it joins the tree. Host.Frame then lets it write
        // "current/max" and show the wheel.
        handler.Initialize(label);
        Host.ShowUi().AddChild(wheel);
        Host.Frame();
        var max = ManaConstants.GetEffectiveMax(Host.Player);
        Assert.Equal(($"3/{max}", true), (label.Text, wheel.Visible));
        Host.Hand("Mllz");
        // Playing Mllz uses all 3 mana, so after the next frame the label reads 0/max.
        Host.Play("Mllz", 1);
        Host.Frame();
        Assert.Equal(($"0/{max}", true), (label.Text, wheel.Visible));
        wheel.QueueFree();
    }

    [Fact]
    public void TheEnergyCounterGetsTheManaWheelAndCardsTheirManaCostBadge()
    {
        Host.StartRun("EvrevelCharacter");
        Host.Fight("Nibbit");
        Host.Hand("Mllz", "Mlhb");
        var screen = Host.ShowUi();
        // The wheel sits at (80, 50) inside EnergyCounter. Mllz's badge shows 3 at (48, 0), while
        // Mlhb's badge exists but is hidden.
        Assert.Equal(new Vector2(80, 50), screen.GetNode<Control>("EnergyCounter/ManaWheel").Position);
        var badge = screen.GetNode<NSecondaryResourceCardCostUi>("Hand/Mllz/mana_card_cost");
        Assert.Equal(("3", true, new Vector2(48, 0)), (badge.Amount.Text, badge.Visible, badge.Position));
        Assert.False(screen.GetNode<Control>("Hand/Mlhb/mana_card_cost").Visible);
        Host.ShowUi();
        // Calling ShowUi again does not add a second wheel.
        Assert.Single(screen.GetNode<Node>("EnergyCounter").GetChildren());
    }

    [Fact]
    public async Task AnimationTriggersReachTheStateMachineAndResolveToTheStatesClip()
    {
        Host.StartRun("EvrevelCharacter");
        Host.Fight("Nibbit");
        var sprite = Host.ShowUi().GetNode<AnimatedSprite2D>("EvrevelCharacter/Visuals/AnimatedSprite2D");
        Assert.Equal("idle_loop", sprite.Animation);
        Host.Hand("Mlcyby");
        Host.Play("Mlcyby");
        // Playing Mlcyby switches the clip to yqact. With 7 Mlyq, Idle resolves to xuruo. With
        // Mlmllbnl applied and damage taken, Attack resolves to attack_H. An unmapped trigger
        // leaves the clip as it was.
        Assert.Equal("yqact", sprite.Animation);
        Host.ApplyPower("Mlyq", 7);
        await CreatureCmd.TriggerAnim(Host.Player.Creature, "Idle", 0);
        Assert.Equal("xuruo", sprite.Animation);
        Host.ApplyPower("Mlmllbnl", 1);
        Host.Damage(1);
        await CreatureCmd.TriggerAnim(Host.Player.Creature, "Attack", 0);
        Assert.Equal("attack_H", sprite.Animation);
        await CreatureCmd.TriggerAnim(Host.Player.Creature, "unmapped", 0);
        Assert.Equal("attack_H", sprite.Animation);
    }
}
