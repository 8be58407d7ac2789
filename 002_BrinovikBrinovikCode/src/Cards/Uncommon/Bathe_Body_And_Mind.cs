/*
 * Power card that plays the owner's cast animation, then applies Bathe_Body_And_Mind_Power to the
 * owner. The amount comes from the Power variable, which is 1 at base and 2 after upgrade.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using Brinovik.BrinovikCode.Powers;

namespace Brinovik.BrinovikCode.Cards.Uncommon;

/// <summary>
/// 洗浴身心：打出时获得<see cref="Bathe_Body_And_Mind_Power"/>，
/// 数值可升级。
/// </summary>
public class Bathe_Body_And_Mind : BrinovikCard
{
    public Bathe_Body_And_Mind() : base(
        cost: 1,
        type: CardType.Power,
        rarity: CardRarity.Uncommon,
        target: TargetType.Self)
    {
    }
    // （该构造函数设置了这张卡的基本信息：费用为 1，属于能力牌类型，罕见，指向自身。）

    public override string PortraitPath => CardPortrait("BatheBodyAndMind.png");
    // （该函数返回了这张卡牌的图片文件路径。该文本的名字实际上位于空间定义，即 CustomCardModel 中。）

    protected override IEnumerable<DynamicVar> CanonicalVars => new DynamicVar[]
    {
        new DynamicVar("Power", 1m)
    };
    // （该函数构造出了一个“动态变量”，名为 Power，初始值为 1。）

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // Awaited first so the cast animation, with the character's own delay, starts before the
        // power lands.
        await CreatureCmd.TriggerAnim(Owner.Creature, "Cast", Owner.Character.CastAnimDelay);

        // IntValue reads the current value, so an upgraded copy applies 2.
        var amount = DynamicVars["Power"].IntValue;
        await PowerCmd.Apply<Bathe_Body_And_Mind_Power>(
            choiceContext,
            Owner.Creature,
            amount,
            Owner.Creature,
            this);
    }

    protected override void OnUpgrade()
    {
        // Raises Power from 1 to 2; only the applied amount changes, while cost and type stay the
        // same.
        DynamicVars["Power"].UpgradeValueBy(1m);
    }
}
