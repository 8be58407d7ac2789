/*
 * Defines a fixed 15 HP minion. On entering a room it gives itself one stack each of Delicious and
 * MinionPower. After that it repeats its single TEMPT move every turn, which plays a banter line
 * and adds one FoodTemptation card to each player's discard pile. Its visuals come from the scene
 * path in its asset profile.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Events.Custom.CrystalSphere;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.MonsterMoves.Intents;
using MegaCrit.Sts2.Core.MonsterMoves.MonsterMoveStateMachine;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Entities.Creatures;
using EVREVEL.Scripts.Cards;
using EVREVEL.Scripts.Powers;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using STS2RitsuLib.Scaffolding.Godot;
using STS2RitsuLib.Graph;
using MegaCrit.Sts2.Core.Entities.Cards;
using System.Threading.Tasks;
using System.Collections.Generic;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Nodes.Vfx;

namespace EVREVEL.Scripts.Monsters;

[RegisterMonster]
public class Cola : ModMonsterTemplate
{
    /// <summary>
    /// Min and max are equal, so HP never varies: always 15.
    /// </summary>
    public override int MinInitialHp => 15;
    public override int MaxInitialHp => 15;

    /// <summary>
    /// The expression body builds a new profile on every access. The visuals factory below relies
    /// on it carrying VisualsScenePath.
    /// </summary>
    public override MonsterAssetProfile? AssetProfile => new(
        $"res://EVREVEL/scenes/monsters/cola.tscn"
    );

    protected override NCreatureVisuals? TryCreateCreatureVisuals()
        => RitsuGodotNodeFactories.CreateFromScenePath<NCreatureVisuals>(AssetProfile!.VisualsScenePath!);

    public override async Task AfterAddedToRoom()
    {
        // Delicious is applied before MinionPower, each with amount 1, and the creature is its own
        // source.
        await PowerCmd.Apply<Delicious>(
            new ThrowingPlayerChoiceContext(), Creature, 1m, Creature, null);

        await PowerCmd.Apply<MinionPower>(
            new ThrowingPlayerChoiceContext(), Creature, 1m, Creature, null);
    }

    protected override MonsterMoveStateMachine GenerateMoveStateMachine()
    {
        var tempt = new MoveState(
            "TEMPT",
            TemptMove,
            new DebuffIntent()
        );

        // With only one state that points back to itself, TEMPT is both the opening move and every
        // later move.
        tempt.FollowUpState = tempt;

        return new MonsterMoveStateMachine(
            new MonsterState[] { tempt },
            tempt
        );
    }

    private async Task TemptMove(IReadOnlyList<Creature> targets)
    {
        // The banter plays before the null check, so the line is spoken even when no cards follow.
        TalkCmd.Play(L10NMonsterLookup("EVREVEL_MONSTER_COLA.moves.TEMPT.banter"), Creature);

        var combatState = Creature.CombatState;
        if (combatState == null) return;

        // Players are handled one after another and each await finishes before the next starts.
        // With two players, each turn adds two cards, one per discard pile.
        foreach (var player in combatState.Players)
        {
            await CardPileCmd.AddToCombatAndPreview<FoodTemptation>(
                [player.Creature],
                PileType.Discard,
                1,
                player
            );
        }
    }
}
