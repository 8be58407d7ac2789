/*
 * An event-rarity, combat-only potion that can target anyone. It always applies 10 TooSpicy to the
 * target. When the target is Mljlboss it also plays an opening animation, waits one second, deals
 * 30 unblockable unpowered damage, applies one JelHunger and plays a pain animation chosen by the
 * target's powers. When used on the drinker's own creature, it also raises max HP by 2 for each
 * FoodTemptation in hand.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Potions;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Logging;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.Monsters;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using STS2RitsuLib.Combat.CardTargeting;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Potions;

[RegisterPotion(typeof(EvrevelPotionPool))]
public class SpicyWingsPotion : ModPotionTemplate
{
    public override PotionRarity Rarity => PotionRarity.Event;
    public override PotionUsage Usage => PotionUsage.CombatOnly;
    public override TargetType TargetType => CustomTargetType.Anyone;

    /// <summary>
    /// The PowerVar's 10 only feeds the displayed value. OnUse passes its own literal 10m, so the
    /// two must be kept equal by hand.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars =>
        [new PowerVar<TooSpicy>(10m)];

    protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
        [HoverTipFactory.FromPower<TooSpicy>()];

    public override PotionAssetProfile AssetProfile => new(
        "res://EVREVEL/ui/potions/spicy_wings_potion.png",
        "res://EVREVEL/ui/potions/spicy_wings_potion.png"
    );

    protected override async Task OnUse(PlayerChoiceContext choiceContext, Creature? target)
    {
        // A null target ends the use with no effect at all.
        if (target == null) return;

        // The boss check is made once, before any effect, and both boss branches use that result.
        bool isJiaolong = target.Monster is Mljlboss;

        // 1. 喂到嘴边时触发「张嘴」动画（仅限 Boss）
        if (isJiaolong)
        {
            await CreatureCmd.TriggerAnim(target, "js1", 0.1f);
            // The one-second wait lets the opening animation play before TooSpicy and the damage
            // land.
            await Cmd.Wait(1.0f);
        }

        // 2. 施加 TooSpicy 10 层
        await PowerCmd.Apply<TooSpicy>(choiceContext, target, 10m, Owner.Creature, null);

        if (isJiaolong)
        {
            // 3. 造成 30 点伤害
            await CreatureCmd.Damage(choiceContext, target, 30m, ValueProp.Unblockable | ValueProp.Unpowered, Owner.Creature, null, null);

            // 4. 给 1 层 JelHunger
            await PowerCmd.Apply<JelHunger>(choiceContext, target, 1m, Owner.Creature, null);

            // 5. 根据当前状态播放对应的动画
            bool hasRage = target.HasPower<Rage>();
            bool hasFull = target.HasPower<Full>();
            // Full outranks Rage: with both powers the animation is dj3, with only Rage it is dj2,
            // and with neither it is dj1. The check runs after the damage and JelHunger are
            // applied, so it reflects the state after them.
            string painAnim = hasFull ? "dj3" : hasRage ? "dj2" : "dj1";
            await CreatureCmd.TriggerAnim(target, painAnim, 0.1f);
        }

        // 6. 对自己使用：手牌中每张诱惑增加 2 点最大生命
        if (target == Owner.Creature)
        {
            var player = Owner;
            if (player != null)
            {
                // Only the hand is counted, not the discard pile where the minions put their
                // cards.
                var handCards = PileType.Hand.GetPile(player).Cards;
                int temptationCount = 0;
                foreach (var card in handCards)
                {
                    if (card is Cards.FoodTemptation)
                    {
                        temptationCount++;
                    }
                }

                // For example, three FoodTemptation cards give 6 max HP. With zero cards,
                // GainMaxHp is not called. The target still received TooSpicy first.
                if (temptationCount > 0)
                {
                    int hpGain = temptationCount * 2;
                    await CreatureCmd.GainMaxHp(target, hpGain);
                }
            }
        }
    }
}
