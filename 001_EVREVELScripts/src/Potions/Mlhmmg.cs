/*
 * Deals damage whose reach depends on the chosen target. Picking a monster hits every living
 * non-pet creature except the user. Picking a player hits only that player for 33 and then gives
 * them 66 Vigor. Each hit first plays a sound and a purple ground-fire effect on the creature,
 * then deals unpowered damage sourced from the user. In the monster branch the chosen monster is
 * hit like any other creature.
 */
using MegaCrit.Sts2.Core.Audio.Debug;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Debug.Logger;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Potions;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.MonsterMoves;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Nodes.Vfx.Backgrounds;
using MegaCrit.Sts2.Core.Nodes.Vfx.Backgrounds.InkEffects;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.Monsters;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Pools;
using System.Linq;
using System.Threading.Tasks;
using STS2RitsuLib.Combat.CardTargeting;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using STS2RitsuLib.Content;
using Godot;
using System.Collections.Generic;

namespace EVREVEL.Scripts.Potions
{
    /// <summary>
    /// 药水：对敌人使用时对除自身外的所有存活生物造成66伤害；对玩家使用时造成33伤害并给予66活力
    /// </summary>
    [RegisterPotion(typeof(EvrevelPotionPool))]
    public class Mlhmmg : ModPotionTemplate
    {
        /// <summary>
        /// 稀有度
        /// </summary>
        public override MegaCrit.Sts2.Core.Entities.Potions.PotionRarity Rarity => MegaCrit.Sts2.Core.Entities.Potions.PotionRarity.Token;

        /// <summary>
        /// 战斗中可用
        /// </summary>
        public override MegaCrit.Sts2.Core.Entities.Potions.PotionUsage Usage => MegaCrit.Sts2.Core.Entities.Potions.PotionUsage.CombatOnly;

        /// <summary>
        /// 任意目标
        /// </summary>
        public override TargetType TargetType => CustomTargetType.Anyone;

        /// <summary>
        /// 贴图资源路径
        /// </summary>
        public override PotionAssetProfile AssetProfile => new(
            imagePath: "res://EVREVEL/ui/potions/mlhmmg.png",
            outlinePath: "res://EVREVEL/ui/potions/mlhmmg.png"
        );

        /// <summary>
        /// The same constant backs the DamageVar in CanonicalVars, while SingleDamage and
        /// VigorAmount have no variable there.
        /// </summary>
        private const int AoeDamage = 66;
        private const int SingleDamage = 33;
        private const int VigorAmount = 66;

        /// <summary>
        /// 变量表
        /// </summary>
        protected override IEnumerable<DynamicVar> CanonicalVars =>
        [
            new DamageVar(AoeDamage, ValueProp.Unpowered)
        ];

        /// <summary>
        /// 在目标身上播放攻击音效与特效
        /// </summary>
        private void PlayAttackEffectOnTarget(Creature target)
        {
            // A new audio player node is created per hit and frees itself when playback finishes.
            var audioStream = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mlcj.mp3");
            // The stream is loaded on every call. If loading yields null, the sound is skipped but
            // the fire effect still runs.
            if (audioStream != null)
            {
                var audioPlayer = new AudioStreamPlayer();
                audioPlayer.Stream = audioStream;
                audioPlayer.Finished += () => audioPlayer.QueueFree();
                var combatRoomNode = NCombatRoom.Instance;
                // Without a combat room the audio player is never added to the tree, though Play is
                // still called.
                if (combatRoomNode != null)
                {
                    combatRoomNode.AddChildSafely(audioPlayer);
                }
                audioPlayer.Play();
            }

            // The fire sound plays only when the effect node was created. The effect is enlarged
            // 1.5 times and is shown only if a combat room exists.
            var fireVfx = NGroundFireVfx.Create(target, VfxColor.Purple);
            if (fireVfx != null)
            {
                SfxCmd.Play("event:/sfx/characters/attack_fire");

                fireVfx.Scale = Vector2.One * 1.5f;
                var combatRoomNode = NCombatRoom.Instance;
                if (combatRoomNode != null)
                {
                    combatRoomNode.CombatVfxContainer.AddChildSafely(fireVfx);
                }
            }
        }

        protected override async Task OnUse(PlayerChoiceContext choiceContext, Creature? target)
        {
            if (target == null)
            {
                return;
            }

            // Uses the user's combat state, not the target's, to find every creature present.
            var combatState = Owner.Creature.CombatState;
            if (combatState == null)
            {
                return;
            }

            if (target.IsMonster)
            {
                // Besides the user, dead and pet creatures are skipped, but other players in the
                // combat state are still hit. The filter is applied lazily as the loop advances,
                // so IsAlive is checked just before each creature is reached.
                var allCreatures = combatState.Creatures.Where(c => c.IsAlive && !c.IsPet && c != Owner.Creature);
                foreach (var creature in allCreatures)
                {
                    // Effects and damage go one creature at a time. Each damage is awaited before
                    // the next creature's effect starts.
                    PlayAttackEffectOnTarget(creature);
                    await CreatureCmd.Damage(choiceContext, creature, AoeDamage, ValueProp.Unpowered, Owner.Creature, null, null);
                }
            }
            else if (target.IsPlayer)
            {
                PlayAttackEffectOnTarget(target);
                await CreatureCmd.Damage(choiceContext, target, SingleDamage, ValueProp.Unpowered, Owner.Creature, null, null);
                // Vigor is applied only after the damage resolves, so the 33 damage is dealt
                // before the player holds the 66 Vigor.
                await PowerCmd.Apply<VigorPower>(choiceContext, target, VigorAmount, Owner.Creature, null);
            }
        }
    }
}
