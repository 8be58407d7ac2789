/*
 * Puts a one-charge counter on its owner. When the owner is on the enemy side, its own attack uses
 * up the charge, and the next enemy turn start then stuns it and removes the power. For example,
 * applied during the player's turn the counter is 1, so the first enemy turn start does nothing.
 * An attack by the owner drops it to 0, and the following enemy turn start stuns and removes it.
 */
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.ValueProps;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using MegaCrit.Sts2.Core.Commands.Builders;
using MegaCrit.Sts2.Core.Saves.Runs;
using System;
using MegaCrit.Sts2.Core.CardSelection;
using MegaCrit.Sts2.Core.Random;
using System.Collections.Generic;

namespace EVREVEL.Scripts.Powers
{
    /// <summary>
    /// 「资源冲突」: 计数器机制
    /// - 施加时 Counter 设为 1
    /// - 敌方每次攻击后 Counter -1
    /// - 敌方回合开始时 Counter 为 0 则触发:眩晕 + 立即移除
    /// </summary>
    [RegisterPower]
    public class Mlzytxnl : ModPowerTemplate
    {
        /// <summary>
        /// Starts at 0 by default, but AfterApplied sets it to 1. It is never decremented below 0,
        /// so a second attack in the same turn changes nothing.
        /// </summary>
        [SavedProperty]
        // 计数器(归零时触发眩晕)
        private int Counter { get; set; } = 0;

        public override PowerType Type => PowerType.Buff;

        public override PowerStackType StackType => PowerStackType.Single;
        
        public override PowerAssetProfile AssetProfile => new(
            IconPath: "res://EVREVEL/ui/powers/mlzytxnl.png",
            BigIconPath: "res://EVREVEL/ui/powers/mlzytxnl.png"
        );

        // 施加时:Counter 设为 1
        public override async Task AfterApplied(Creature? applier, CardModel? cardSource)
        {
            // Applying the power again sets the counter back to 1 rather than adding to it.
            Counter = 1;
            await Task.CompletedTask;
        }

        // 每一次攻击后:Counter -1
        public override async Task AfterAttack(
            PlayerChoiceContext choiceContext,
            AttackCommand command)
        {
            // Only an owner on the enemy side spends the charge.
            if (Owner.Side != CombatSide.Enemy)
                return;

            if (command.Attacker != Owner)
                return;
            
            if (Counter <= 0)
                return;
                
            Counter--;
        }

        // 敌方回合开始:Counter 归零时触发效果并销毁
        public override async Task AfterSideTurnStart(
            CombatSide side,
            IReadOnlyList<Creature> participants,
            ICombatState combatState)
        {
            // 只在敌方回合开始时检查 Counter
            if (side != CombatSide.Enemy)
                return;
                
            // Counter 归零: 眩晕 + 立即销毁
            if (Counter == 0)
            {
                // The stun comes before removal, and both are awaited so removal waits for the
                // stun to finish.
                await CreatureCmd.Stun(Owner);
                await PowerCmd.Remove(this);
            }
        }

    }
}
