/*
 * Relic that, at the start of its owner's turn, summons one random food monster (Cola, Fries,
 * Hamburger or SpicyWings) on the enemy side when fewer than four are alive. The new creature's
 * node is moved to a random spot above the centre of the visible area, retried up to 50 times to
 * keep it at least 150 units from spots this relic placed before. _occupiedPositions keeps those
 * placed spots across turns and each turn is cut down to spots that still have a living food
 * monster within 10 units.
 */
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Relics;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Random;
using MegaCrit.Sts2.Core.Models;
using EVREVEL.Scripts.Monsters;
using EVREVEL.Scripts.Pools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace EVREVEL.Scripts.Relics
{
    /// <summary>
    /// 剑鸡垃圾炸弹
    /// </summary>
    [RegisterRelic(typeof(EvrevelRelicPool))]
    public class Mljlkcd : ModRelicTemplate
    {
        public override RelicRarity Rarity => RelicRarity.Ancient;

        protected override IEnumerable<MegaCrit.Sts2.Core.Localization.DynamicVars.DynamicVar> CanonicalVars => [];

        public override RelicAssetProfile AssetProfile => new(
            IconPath: "res://EVREVEL/ui/relics/mljlkcd.png",
            IconOutlinePath: "res://EVREVEL/ui/relics/mljlkcd.png",
            BigIconPath: "res://EVREVEL/ui/relics/mljlkcd.png"
        );

        /// <summary>
        /// Not saved; holds global positions of monsters this relic placed, used only to space out
        /// new ones.
        /// </summary>
        private List<Vector2> _occupiedPositions = new();

        public override async Task AfterPlayerTurnStart(PlayerChoiceContext choiceContext, MegaCrit.Sts2.Core.Entities.Players.Player player)
        {
            if (player != Owner)
            {
                return;
            }

            var combatState = player.Creature.CombatState;
            if (combatState == null)
            {
                return;
            }
            // Counts every living food monster in the combat, including ones this relic did not
            // summon.
            var foodMonsters = combatState.Creatures
                .Where(c => c.IsAlive && (
                    c.Monster is Cola ||
                    c.Monster is Fries ||
                    c.Monster is Hamburger ||
                    c.Monster is SpicyWings))
                .ToList();

            // Creatures with no node map to Vector2.Zero and are dropped here, so they free up no
            // remembered spot.
            var alivePositions = foodMonsters
                .Select(c => MegaCrit.Sts2.Core.Nodes.Rooms.NCombatRoom.Instance?.GetCreatureNode(c)?.GlobalPosition ?? Vector2.Zero)
                .Where(p => p != Vector2.Zero)
                .ToList();
            // Drops remembered spots with no living food monster within 10 units, so spots of dead
            // monsters can be reused.
            _occupiedPositions = _occupiedPositions.Where(pos => alivePositions.Any(alive => alive.DistanceTo(pos) < 10f)).ToList();

            // At most one food monster is added per turn; e.g. with 2 alive, it takes two more
            // turns to reach 4.
            if (foodMonsters.Count < 4)
            {
                // Type choice and both position offsets draw from the run's Shuffle stream,
                // advancing the sequence other Shuffle users see.
                var rng = combatState.RunState.Rng.Shuffle;
                var foodTypes = new List<Type>
                {
                    typeof(Cola),
                    typeof(Fries),
                    typeof(Hamburger),
                    typeof(SpicyWings)
                };

                var selectedType = foodTypes[rng.NextInt(foodTypes.Count)];

                // Maps the chosen Type to its model; the chain covers every entry of foodTypes.
                MonsterModel? monsterModel = null;
                if (selectedType == typeof(Cola))
                    monsterModel = MegaCrit.Sts2.Core.Models.ModelDb.Monster<Cola>();
                else if (selectedType == typeof(Fries))
                    monsterModel = MegaCrit.Sts2.Core.Models.ModelDb.Monster<Fries>();
                else if (selectedType == typeof(Hamburger))
                    monsterModel = MegaCrit.Sts2.Core.Models.ModelDb.Monster<Hamburger>();
                else if (selectedType == typeof(SpicyWings))
                    monsterModel = MegaCrit.Sts2.Core.Models.ModelDb.Monster<SpicyWings>();

                if (monsterModel == null)
                {
                    return;
                }

                var summonedMonster = await MegaCrit.Sts2.Core.Commands.CreatureCmd.Add(
                    monsterModel.ToMutable(),
                    combatState,
                    MegaCrit.Sts2.Core.Combat.CombatSide.Enemy
                );

                if (summonedMonster != null)
                {
                    var creatureNode = MegaCrit.Sts2.Core.Nodes.Rooms.NCombatRoom.Instance?.GetCreatureNode(summonedMonster);
                    if (creatureNode != null)
                    {
                        Vector2 offset;
                        var room = MegaCrit.Sts2.Core.Nodes.Rooms.NCombatRoom.Instance;
                        // Base point is the room's global position plus half the visible viewport
                        // size; with the room at the origin this is the screen centre.
                        Vector2 basePos = room?.GlobalPosition ?? new Vector2(0, 0);
                        var viewport = room?.GetViewport();
                        if (viewport != null)
                        {
                            basePos += viewport.GetVisibleRect().Size / 2;
                        }
                        int attempts = 0;
                        do
                        {
                            // X offset in [-200, 200).
                            float xOffset = (float)(rng.NextDouble() * 400 - 200);
                            // Y offset in (-300, -80], so the monster is always placed above the
                            // base point; e.g. a roll of 0.5 gives -190.
                            float yOffset = (float)(rng.NextDouble() * -220 - 80);
                            offset = new Vector2(xOffset, yOffset);
                            attempts++;
                        } while (attempts < 50 && _occupiedPositions.Any(p => p.DistanceTo(basePos + offset) < 150f));
                        Vector2 targetPos = basePos + offset;

                        creatureNode.GlobalPosition = targetPos;
                        _occupiedPositions.Add(targetPos);
                    }
                }
            }
        }
    }
}
