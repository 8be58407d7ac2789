/*
 * Works as a feeding potion that can target any creature, healing the target for 20. A monster
 * holding WantHamburger loses that power, and any Rage, and is then given one Satisfied. An
 * Mljlboss target also plays an opening animation, receives one JelHunger, and ends on an
 * animation chosen from the powers it still has. If users drink it themselves, they gain 2 max HP
 * per FoodTemptation in their hand.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Debug.Logger;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Potions;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.MonsterMoves;
using MegaCrit.Sts2.Core.Models;
using EVREVEL.Scripts.Pools;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.Cards;
using EVREVEL.Scripts.Monsters;
using EVREVEL.Scripts.Powers;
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
    /// 药水：回复20生命，敌人想要时满足后清除怒气并获得满足
    /// </summary>
    [RegisterPotion(typeof(EvrevelPotionPool))]
    public class HamburgerPotion : ModPotionTemplate
    {
        /// <summary>
        /// 稀有度 - 藏品级别
        /// </summary>
        public override MegaCrit.Sts2.Core.Entities.Potions.PotionRarity Rarity => MegaCrit.Sts2.Core.Entities.Potions.PotionRarity.Token;

        /// <summary>
        /// 使用方式 - 战斗中可用
        /// </summary>
        public override MegaCrit.Sts2.Core.Entities.Potions.PotionUsage Usage => MegaCrit.Sts2.Core.Entities.Potions.PotionUsage.CombatOnly;

        /// <summary>
        /// 目标类型 - 任意目标
        /// </summary>
        public override TargetType TargetType => CustomTargetType.Anyone;

        /// <summary>
        /// 药水效果数值变量
        /// </summary>
        protected override IEnumerable<DynamicVar> CanonicalVars =>
        [
        ];

        /// <summary>
        /// 资产配置
        /// </summary>
        public override PotionAssetProfile AssetProfile => new(
            imagePath: "res://EVREVEL/ui/potions/hamburger_potion.png",
            outlinePath: "res://EVREVEL/ui/potions/hamburger_potion.png"
        );

        /// <summary>
        /// 药水使用效果
        /// </summary>
        protected override async Task OnUse(PlayerChoiceContext choiceContext, Creature? target)
        {
            // A missing target ends the use at once, before any heal, power change or bonus.
            if (target == null) return;

            // Computed before anything changes, so the same result decides both the opening and
            // the closing animation.
            bool isJiaolong = target.Monster is Mljlboss;
            if (isJiaolong)
            {
                await CreatureCmd.TriggerAnim(target!, "js1", 0.1f);
                // The one-second wait separates the opening animation from the heal that follows.
                await Cmd.Wait(1.0f);
            }
            // 目标回复20生命
            await CreatureCmd.Heal(target, 20, true);

            // 满足进食条件时清除对应怒气。
            bool isCorrectFeed = false;
            // Players never pass this test, and a monster without WantHamburger keeps any Rage it
            // has.
            if (target.IsMonster && target.HasPower<WantHamburger>())
            {
                var wantHamburger = target.GetPower<WantHamburger>();
                if (wantHamburger != null)
                {
                    await PowerCmd.Remove(wantHamburger);
                    // The feed counts only when the WantHamburger instance was found and removed.
                    // A null lookup still lets Rage be cleared, but Satisfied is not granted.
                    isCorrectFeed = true;
                }

                if (target.HasPower<Rage>())
                {
                    var rage = target.GetPower<Rage>();
                    if (rage != null)
                    {
                        await PowerCmd.Remove(rage);
                    }
                }
            }
            
            if (isCorrectFeed)
            {
                // Satisfied is granted only after WantHamburger and Rage are gone.
                await PowerCmd.Apply<Satisfied>(choiceContext, target, 1, Owner.Creature, null);
            }

            if (isJiaolong)
            {
                await PowerCmd.Apply<JelHunger>(choiceContext, target, 1, Owner.Creature, null);
                bool hasRage = target.HasPower<Rage>();
                bool hasFull = target.HasPower<Full>();
                // The animation is dj3 when Full is present, no matter what else is. It is dj2
                // when only Rage remains, and dj1 otherwise. It is read after Rage removal and
                // JelHunger, so a correctly fed target normally no longer counts as raging.
                string animName = hasFull ? "dj3" : (hasRage ? "dj2" : "dj1");
                await CreatureCmd.TriggerAnim(target, animName, 0.1f);
            }

            // Self-target bonus: only when targeting the owner's own creature
            if (target == Owner.Creature)
            {
                var player = Owner;
                if (player != null)
                {
                    var handCards = PileType.Hand.GetPile(player).Cards;
                    int temptationCount = 0;
                    foreach (var card in handCards)
                    {
                        if (card is FoodTemptation)
                        {
                            temptationCount++;
                        }
                    }
                    if (temptationCount > 0)
                    {
                        // For example, two FoodTemptation cards in hand give 4 max HP. An empty
                        // count skips the call.
                        int hpGain = temptationCount * 2;
                        await CreatureCmd.GainMaxHp(target, hpGain);
                    }
                }
            }
        }
    }
}
