/*
 * Runs a branching event that trades HP for rewards step by step. It is offered only before act
 * index 3 and only when some player is the Evrevel character. The first choice either heals and
 * ends, or, for an Evrevel owner, offers a mushroom reward at a cost of 25% of current HP. After
 * that, the player can take the Mlmglz relic and stop, or take it and pay another 25% to choose
 * between gold and the Mlcxjq relic, which costs half of current HP. Each HP cost is computed from
 * the HP left at that moment, so the losses compound.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Events;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Characters;
using MegaCrit.Sts2.Core.Models.Rooms;
using MegaCrit.Sts2.Core.Runs;
using MegaCrit.Sts2.Core.Rewards;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.Cards;
using EVREVEL.Scripts.Rewards;
using EVREVEL.Scripts.Relics;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Events;

/// <summary>
/// 情事 - 共享事件实现
/// </summary>
[RegisterSharedEvent]
public class Mlcxjqsj : ModEventTemplate
{
    /// <summary>
    /// The background image shown behind every page of this event.
    /// </summary>
    public override EventAssetProfile AssetProfile => new(BackgroundScenePath: "res://EVREVEL/ui/events/mlcxjqsj.png");

    /// <summary>
    /// The Gold value of 200 is paid in phase 3. The Heal value of 30 is used by the heal option.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new GoldVar(200),
        new HealVar(30),
    ];

    public override bool IsAllowed(IRunState runState)
    {
        // Outside the Evrevel-player check, this also needs the act index to be below 3.
        return runState?.Players.Any(p => p.Character is EvrevelCharacter) == true && runState.CurrentActIndex < 3;
    }

    /// <summary>
    /// 在事件启动后设置CG解锁
    /// </summary>
    public override async Task AfterEventStarted()
    {
        // 门门角色解锁CG
        var relic = Owner?.GetRelic<Mlyw>();
        // The CG with index 30 is unlocked only when the owner holds the Mlyw relic.
        relic?.UnlockCg(30);
        await Task.CompletedTask;
    }

    protected override IReadOnlyList<EventOption> GenerateInitialOptions() =>
    [
        new(this, HealHealth, InitialOptionKey("HEAL_HEALTH")),
        new(this, GetMushroomAndContinue, InitialOptionKey("GET_MUSHROOM_CONTINUE")),
    ];

    /// <summary>
    /// 情事 - 喝壶
    /// </summary>
    private async Task HealHealth()
    {
        if (Owner == null)
            return;
        // Heals by the Heal value, 30, then ends the event.
        await CreatureCmd.Heal(Owner.Creature, (int)DynamicVars.Heal.BaseValue, true);
        SetEventFinished(L10NLookup($"{Id.Entry}.pages.HEAL_FINISH.description"));
    }

    /// <summary>
    /// 情事 - 读书
    /// </summary>
    private async Task GetMushroomAndContinue()
    {
        if (Owner == null)
            return;

        // 检查玩家是否为门门角色
        var isEvrevelCharacter = Owner.Character is EvrevelCharacter;

        // IsAllowed only checks that some player is Evrevel, so an owner who is another character
        // ends the event here with no cost.
        if (!isEvrevelCharacter)
        {
            // 非门门角色
            SetEventFinished(L10NLookup($"{Id.Entry}.pages.NOT_EVREVEL.description"));
            return;
        }

        // 获得蘑菇奖励
        var rng = Owner.RunState.Rng.Shuffle;
        // The reward is built with the run's Shuffle random stream.
        var reward = new MushroomReward(Owner, rng);
        // The reward is offered before the HP cost is taken.
        await RewardsCmd.OfferCustom(Owner, new List<Reward> { reward });

        // 丢失当前HP的25%（向下取整）
        var currentHp = Owner.Creature.CurrentHp;
        // 25% of current HP, truncated. For example, 39 HP gives 9.75, which becomes 9. At 3 HP or
        // less the result is 0 and no damage is dealt.
        var damage = (int)(currentHp * 0.25);
        if (damage > 0)
        {
            await CreatureCmd.Damage(new ThrowingPlayerChoiceContext(), Owner.Creature, damage, ValueProp.Unblockable | ValueProp.Unpowered, null, null);
        }

        // The event continues into phase 2 by replacing its page and options.
        SetEventState(L10NLookup($"{Id.Entry}.pages.PHASE2.description"),
        [
            new EventOption(this, TakeBasketAndEnd, ModOptionKey("PHASE2", "TAKE_BASKET_END")),
            new EventOption(this, TakeBasketAndContinue, ModOptionKey("PHASE2", "TAKE_BASKET_CONTINUE"))
        ]);
    }

    /// <summary>
    /// 情事 - 拿蘑菇篮子并结束
    /// </summary>
    private async Task TakeBasketAndEnd()
    {
        if (Owner == null)
            return;
        // Grants the relic and ends the event, with no further HP cost.
        await RelicCmd.Obtain<Mlmglz>(Owner);
        SetEventFinished(L10NLookup($"{Id.Entry}.pages.BASKET_GOT_END.description"));
    }

    /// <summary>
    /// 情事 - 拿蘑菇篮子继续
    /// </summary>
    private async Task TakeBasketAndContinue()
    {
        if (Owner == null)
            return;
        await RelicCmd.Obtain<Mlmglz>(Owner);

        // 丢失当前HP的25%（向下取整）
        var currentHp = Owner.Creature.CurrentHp;
        // The second 25% is taken from the HP that remains. For example, 40 HP loses 10 to reach
        // 30, then loses 7 (7.5 truncated) to reach 23.
        var damage = (int)(currentHp * 0.25);
        if (damage > 0)
        {
            await CreatureCmd.Damage(new ThrowingPlayerChoiceContext(), Owner.Creature, damage, ValueProp.Unblockable | ValueProp.Unpowered,
                null, null);
        }

        // Both phase 3 options end the event.
        SetEventState(L10NLookup($"{Id.Entry}.pages.PHASE3.description"),
        [
            new EventOption(this, GetGold, ModOptionKey("PHASE3", "GET_GOLD")),
            new EventOption(this, TakeMlcxjq, ModOptionKey("PHASE3", "TAKE_MLCXJQ"))
        ]);
    }

    /// <summary>
    /// 情事-拿钱
    /// </summary>
    private async Task GetGold()
    {
        if (Owner == null)
            return;
        // Pays the Gold value, 200.
        await PlayerCmd.GainGold((int)DynamicVars.Gold.BaseValue, Owner, false);
        SetEventFinished(L10NLookup($"{Id.Entry}.pages.GOLD_GOT.description"));
    }

    /// <summary>
    /// 情事-拿遗物
    /// </summary>
    private async Task TakeMlcxjq()
    {
        if (Owner == null)
            return;

        // 失去当前HP的一半
        var currentHp = Owner.Creature.CurrentHp;
        // Half of current HP, truncated. For example, 23 HP loses 11 and keeps 12. At 1 HP the
        // result is 0, the hit is skipped, and the relic is still granted.
        var damage = (int)(currentHp * 0.5);
        if (damage > 0)
        {
            await CreatureCmd.Damage(new ThrowingPlayerChoiceContext(), Owner.Creature, damage, ValueProp.Unblockable | ValueProp.Unpowered,
                null, null);
        }

        // 获得遗物
        await RelicCmd.Obtain<Mlcxjq>(Owner);

        SetEventFinished(L10NLookup($"{Id.Entry}.pages.MLCXJQ_GOT.description"));
    }
}
