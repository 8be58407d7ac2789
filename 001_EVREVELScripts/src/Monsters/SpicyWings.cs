/*
 * A food minion with a fixed 15 HP that, once placed in combat, gives itself one stack each of
 * Delicious and MinionPower. Its move state machine holds a single TEMPT state that follows
 * itself, so every turn it speaks a localized line and adds one FoodTemptation card to each
 * player's draw pile.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.MonsterMoves;
using MegaCrit.Sts2.Core.MonsterMoves.Intents;
using MegaCrit.Sts2.Core.MonsterMoves.MonsterMoveStateMachine;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using EVREVEL.Scripts.Monsters;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Cards;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using STS2RitsuLib.Scaffolding.Godot;
using MegaCrit.Sts2.Core.Entities.Ascension;
namespace EVREVEL.Scripts.Monsters;

[RegisterMonster]
public class SpicyWings : ModMonsterTemplate // Inherit from ModMonsterTemplate
{
/// <summary>
/// Min and max are equal, so the starting HP never varies: it is always 15.
/// </summary>
public override int MinInitialHp => 15; // 设置最小生命值
public override int MaxInitialHp => 15; // 设置最大生命值


public override MonsterAssetProfile AssetProfile => new(
        VisualsScenePath: "res://EVREVEL/scenes/monsters/spicy_wings.tscn");

    /// <summary>
    /// Builds the visuals node from the same path that AssetProfile reports, so the scene path only
    /// has to change in one place.
    /// </summary>
    protected override NCreatureVisuals? TryCreateCreatureVisuals()
    {
        return RitsuGodotNodeFactories.CreateFromScenePath<NCreatureVisuals>(AssetProfile.VisualsScenePath);
    }


    /// <summary>
    /// Runs once when the creature enters the room; both powers use amount 1 and name this creature
    /// as both target and source, and they are applied one after the other.
    /// </summary>
    public override async Task AfterAddedToRoom()
    {
        await PowerCmd.Apply<Delicious>(new ThrowingPlayerChoiceContext(), Creature, 1, Creature, null, false);
        await PowerCmd.Apply<MinionPower>(new ThrowingPlayerChoiceContext(), Creature, 1, Creature, null, false);
    }

    protected override MonsterMoveStateMachine GenerateMoveStateMachine()
    {
        var temptMove = new MoveState("TEMPT", TemptMove, new DebuffIntent(isStrongDebuff: false));

        // Making TEMPT its own follow-up repeats it every turn; the intent shown to players is a
        // debuff that is not marked as strong.
        temptMove.FollowUpState = temptMove;

        return new MonsterMoveStateMachine(new[] { temptMove }, temptMove);
    }

    private async Task TemptMove(IReadOnlyList<Creature> targets)
    {
        TalkCmd.Play(L10NMonsterLookup("EVREVEL_MONSTER_SPICY_WINGS.moves.TEMPT.banter"), Creature, VfxColor.Purple);

        var combatState = Creature.CombatState;
        // With no combat state the banter has already played, but no cards are added.
        if (combatState == null) return;

        foreach (var player in combatState.Players)
        {
            // One card per player, added to that player's draw pile with a preview, and awaited
            // player by player in list order.
            await CardPileCmd.AddToCombatAndPreview<FoodTemptation>(new[] { player.Creature }, PileType.Draw, 1, player);
        }
    }
}
