/*
 * Runs a branching event with three opening choices. Leave ends the event at once. HaveADrink
 * trades 15 gold for one Mljbtt potion. Work is only for an Evrevel-character owner: it costs HP,
 * then offers gold or a deeper path through a relic and a final trade of stored mana or a curse
 * card for the same potion. Each handler replaces the options with SetEventState or ends the event
 * with SetEventFinished, and each returns early when Owner is null.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Events;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Runs;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.Rewards;
using EVREVEL.Scripts.Cards;
using EVREVEL.Scripts.Potions;
using EVREVEL.Scripts.Relics;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Events;

/// <summary>
/// 暗狎卵邻 - 共享事件实现
/// </summary>
[RegisterSharedEvent]
public class Ahjlb : ModEventTemplate
{
    /// <summary>
    /// The background image shown behind every page of this event.
    /// </summary>
    public override EventAssetProfile AssetProfile => new(BackgroundScenePath: "res://EVREVEL/ui/events/ahjlb.png");

    /// <summary>
    /// The Gold value of 100 is what GetGold pays. The Heal value of 10 heals nothing here: Work
    /// reads it as the HP cost of working.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new GoldVar(100),
        new HealVar(10)
    ];

    public override bool IsAllowed(IRunState runState)
    {
        // The event is offered only when at least one player is the Evrevel character; a null run
        // state yields false.
        return runState?.Players.Any(p => p.Character is EvrevelCharacter) == true;
    }

    /// <summary>
    /// 在事件启动后设置CG解锁
    /// </summary>
    public override async Task AfterEventStarted()
    {
        // 门门角色解锁CG
        var relic = Owner?.GetRelic<Mlyw>();
        // The CG with index 32 is unlocked only when the owner holds the Mlyw relic. A missing
        // owner or relic skips the unlock quietly.
        relic?.UnlockCg(32);
        await Task.CompletedTask;
    }

    /// <summary>
    /// Each option binds a handler method to a localization key. The handler runs when the player
    /// picks that option.
    /// </summary>
    protected override IReadOnlyList<EventOption> GenerateInitialOptions() =>
    [
        new(this, Leave, InitialOptionKey("LEAVE")),
        new(this, HaveADrink, InitialOptionKey("HAVE_A_DRINK")),
        new(this, Work, InitialOptionKey("WORK")),
    ];

    /// <summary>
    /// 暗狎卵邻-离开
    /// </summary>
    private async Task Leave()
    {
        SetEventFinished(L10NLookup($"{Id.Entry}.pages.LEAVE.description"));
        await Task.CompletedTask;
    }

    /// <summary>
    /// 暗狎卵邻-喝一杯
    /// </summary>
    private async Task HaveADrink()
    {
        // With no owner, the handler returns without finishing the event or changing its options.
        if (Owner == null)
            return;

        // 检查是否有足够的波德
        if (Owner.Gold < 15)
        {
            // Exactly 15 gold is enough. For example, 15 gold is paid down to 0, while 14 ends the
            // event here at no cost.
            SetEventFinished(L10NLookup($"{Id.Entry}.pages.NOT_ENOUGH_GOLD.description"));
            return;
        }

        // 扣除15波德
        await PlayerCmd.GainGold(-15, Owner, false);

        // 给玩家一个门门云浆药水
        await PotionCmd.TryToProcure<Mljbtt>(Owner);

        SetEventFinished(L10NLookup($"{Id.Entry}.pages.DRINK.description"));
    }

    /// <summary>
    /// 暗狎卵邻-工作
    /// </summary>
    private async Task Work()
    {
        if (Owner == null)
            return;

        // 检查玩家是否为门门角色
        var isEvrevelCharacter = Owner.Character is EvrevelCharacter;

        // IsAllowed only requires some player in the run to be Evrevel. The owner who picks this
        // option can still be another character, so they get this page instead of the work path.
        if (!isEvrevelCharacter)
        {
            // 非门门角色
            SetEventFinished(L10NLookup($"{Id.Entry}.pages.NOT_EVREVEL.description"));
            return;
        }

        // 使用事件变量中的治疗值作为伤害值
        var damage = (int)DynamicVars.Heal.BaseValue;

        // HP must be strictly above the cost, so the self-damage can never reduce HP to 0. With
        // the cost at 10, a player on 10 HP is refused, and a player on 11 HP ends at 1.
        if (Owner.Creature.CurrentHp <= damage)
        {
            // 伤害不够扣
            SetEventFinished(L10NLookup($"{Id.Entry}.pages.NOT_ENOUGH_HP.description"));
            return;
        }

        // 自残按钮 - 损失HP流失
        await CreatureCmd.Damage(new ThrowingPlayerChoiceContext(), Owner.Creature, damage, ValueProp.Unblockable | ValueProp.Unpowered,
            null, null);

        // The event does not end here. Its page and options are swapped for phase 2, and the HP
        // already lost stays lost.
        SetEventState(L10NLookup($"{Id.Entry}.pages.PHASE2.description"),
        [
            new EventOption(this, GetGold, ModOptionKey("PHASE2", "GET_GOLD")),
            new EventOption(this, SpecialWork, ModOptionKey("PHASE2", "SPECIAL_WORK"))
        ]);
    }

    /// <summary>
    /// 暗狎卵邻-拿钱
    /// </summary>
    private async Task GetGold()
    {
        if (Owner == null)
            return;
        // Pays the Gold value, 100, and ends the event.
        await PlayerCmd.GainGold((int)DynamicVars.Gold.BaseValue, Owner, false);
        SetEventFinished(L10NLookup($"{Id.Entry}.pages.GOLD_GOT.description"));
    }

    /// <summary>
    /// 暗狎卵邻-特殊工作
    /// </summary>
    private async Task SpecialWork()
    {
        if (Owner == null)
            return;
        // 获得祈愿遗物
        await RelicCmd.Obtain<Mltnlf>(Owner);
        // The relic is granted before the phase 3 choice, so the player keeps it whichever option
        // follows.
        SetEventState(L10NLookup($"{Id.Entry}.pages.PHASE3.description"),
        [
            new EventOption(this, UseMana, ModOptionKey("PHASE3", "USE_MANA")),
            new EventOption(this, AddTimeCurseCard, ModOptionKey("PHASE3", "ADD_REGRET_CARD"))
        ]);
    }

    /// <summary>
    /// 暗狎卵邻-使用泉涌混存
    /// </summary>
    private async Task UseMana()
    {
        if (Owner == null)
            return;

        var storageRelic = Owner.GetRelic<Mlyw>();
        // More than 20 stored mana is needed. At 20 or less, or without the Mlyw relic, the curse
        // path runs. At 21, the else branch leaves 1.
        if (storageRelic == null || storageRelic.StoredCurrentMana <= 20)
        {
            // 没有泉涌混存遗物或存储的能量不超过20点，使用加后悔卡流程
            await CardPileCmd.AddCurseToDeck<Mlsqsj01>(Owner);

            // The fallback still grants the potion, so both branches give the same potion. Only
            // what it costs and the page text differ.
            await PotionCmd.TryToProcure<Mljbtt>(Owner);
            SetEventFinished(L10NLookup($"{Id.Entry}.pages.NOT_ENOUGH_MANA_ADD_REGRET.description"));
        }
        else
        {
            // 有泉涌混存遗物且存储能量充足，消耗20点能量
            storageRelic.StoredCurrentMana -= 20;

            // 给玩家一个门门云浆药水
            await PotionCmd.TryToProcure<Mljbtt>(Owner);
            SetEventFinished(L10NLookup($"{Id.Entry}.pages.MANA_USED.description"));
        }
    }

    /// <summary>
    /// 暗狎卵邻-加后悔卡
    /// </summary>
    private async Task AddTimeCurseCard()
    {
        if (Owner == null)
            return;
        // The same curse-then-potion outcome as UseMana's fallback, shown with its own finish
        // page.
        await CardPileCmd.AddCurseToDeck<Mlsqsj01>(Owner);

        await PotionCmd.TryToProcure<Mljbtt>(Owner);
        SetEventFinished(L10NLookup($"{Id.Entry}.pages.REGRET_ADDED.description"));
    }
}
