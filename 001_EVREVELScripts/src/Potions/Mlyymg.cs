/*
 * Defines an event-rarity potion that swaps HP percentages between its user and any chosen
 * creature. Both ratios are read before either creature changes. Each new HP is rounded up and
 * clamped between 1 and that creature's max HP. Each difference is then applied as a heal or as
 * unblockable, unpowered damage, the user first.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Potions;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.ValueProps;
using STS2RitsuLib.Combat.CardTargeting;
using EVREVEL.Scripts.Pools;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Potions;

[RegisterPotion(typeof(EvrevelPotionPool))]
public class Mlyymg : ModPotionTemplate
{
    public override PotionRarity Rarity => PotionRarity.Event;
    public override PotionUsage Usage => PotionUsage.CombatOnly;
    public override TargetType TargetType => CustomTargetType.Anyone;

    public override PotionAssetProfile AssetProfile => new(
        ImagePath: "res://EVREVEL/ui/potions/mlyymg.png",
        OutlinePath: "res://EVREVEL/ui/potions/mlyymg.png"
    );

    protected override IEnumerable<DynamicVar> CanonicalVars => Array.Empty<DynamicVar>();

    protected override async Task OnUse(PlayerChoiceContext choiceContext, Creature? target)
    {
        if (target == null) return;

        // 物主 = 玩家（使用药水的那个玩家）
        var user = Owner.Creature;
        if (user == null) return;

        int userMaxHp = user.MaxHp;
        int targetMaxHp = target.MaxHp;

        // A zero max HP would divide by zero in the ratios below, so the potion stops here
        // instead.
        if (userMaxHp <= 0 || targetMaxHp <= 0) return;

        int userCurrentHp = user.CurrentHp;
        int targetCurrentHp = target.CurrentHp;

        // 计算当前血量比例
        double userPercent = (double)userCurrentHp / userMaxHp;
        double targetPercent = (double)targetCurrentHp / targetMaxHp;

        // 计算交换后的新血量
        int newUserHp = (int)Math.Ceiling(userMaxHp * targetPercent);
        // Example: a user at 30/60 and a target at 90/100 give newUserHp = ceil(60 × 0.9) = 54 and
        // newTargetHp = ceil(100 × 0.5) = 50, so the user heals 24 and the target takes 40.
        int newTargetHp = (int)Math.Ceiling(targetMaxHp * userPercent);

        // 确保血量在合理范围内（至少1）
        newUserHp = Math.Clamp(newUserHp, 1, userMaxHp);
        newTargetHp = Math.Clamp(newTargetHp, 1, targetMaxHp);

        // 玩家血量变化
        int userDiff = newUserHp - userCurrentHp;
        if (userDiff > 0)
        {
            await CreatureCmd.Heal(user, userDiff, true);
        }
        else if (userDiff < 0)
        {
            // The null is cast to CardModel? so the call resolves to the overload taking a card,
            // with no card attached.
            await CreatureCmd.Damage(choiceContext, user, -userDiff, ValueProp.Unblockable | ValueProp.Unpowered, (CardModel?)null);
        }

        // 目标血量变化
        int targetDiff = newTargetHp - targetCurrentHp;
        if (targetDiff > 0)
        {
            await CreatureCmd.Heal(target, targetDiff, true);
        }
        else if (targetDiff < 0)
        {
            await CreatureCmd.Damage(choiceContext, target, -targetDiff, ValueProp.Unblockable | ValueProp.Unpowered, (CardModel?)null);
        }
    }
}
