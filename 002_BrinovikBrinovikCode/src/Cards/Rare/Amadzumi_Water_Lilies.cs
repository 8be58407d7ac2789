/*
 * Attack card that draws cards and then hits random enemies once per point of energy cost among
 * the cards it read from the draw pile. Before the draw, it takes the leading cards of the draw
 * pile and sums their resolved costs. After the draw, it runs that many attacks; each attack plays
 * the attack animation and then a damage command. The animation switches back to idle once, after
 * the last hit.
 */
using System.Collections.Generic;
using System.Linq;
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.ValueProps;

namespace Brinovik.BrinovikCode.Cards.Rare;
public class Amadzumi_Water_Lilies : BrinovikCard
{
    // 能量消耗，卡牌类型，稀有度，目标类型
    public Amadzumi_Water_Lilies() : base(1, CardType.Attack, CardRarity.Rare, TargetType.AnyEnemy)
    {}
    public override string PortraitPath => CardPortrait("AmadzumiWaterLilies.png");
    protected override IEnumerable<DynamicVar> CanonicalVars => [new DamageVar(8, ValueProp.Move), new CardsVar(2)];
    protected override IEnumerable<IHoverTip> ExtraHoverTips => 
    [EnergyHoverTip];
    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {int drawCount = DynamicVars.Cards.IntValue;
        int damagePerHit = DynamicVars.Damage.IntValue;

        var drawPile = PileType.Draw.GetPile(Owner);
        // The pile is read before the draw, so the hit count comes from the cards there now. Two
        // cards costing 1 and 2 give 3 hits of 8 damage each, or 11 damage once upgraded.
        CardModel[] cardsToDraw = drawPile.Cards.Take(drawCount).ToArray();

        // An empty draw pile ends the play here, so no cards are drawn and no hits happen.
        if (cardsToDraw.Length == 0) return;

        // 计算总伤害次数（将要抽到的牌的cost总和）
        int totalHits = cardsToDraw.Sum(card => card.EnergyCost.GetResolved());

        await CardPileCmd.Draw(choiceContext, DynamicVars.Cards.BaseValue, Owner, fromHandDraw: false);

        // 逐次播放攻击动画，全部打完后切回idle
        if (totalHits > 0)
        {
            for (int i = 0; i < totalHits; i++)
            {
                await BrinovikAnimHelper.PlayAttackAsync(Owner.Creature);
                await DamageCmd.Attack(damagePerHit)
                    .FromCard(this)
                    .TargetingRandomOpponents(CombatState, true)
                    .WithHitFx("vfx/vfx_attack_blunt", sfx: "blunt_attack.mp3")
                    .Execute(choiceContext);
            }
            BrinovikAnimHelper.SwitchToIdle();
        }
    }

    protected override void OnUpgrade()
    {
        DynamicVars.Damage.UpgradeValueBy(3m);
        DynamicVars.Cards.UpgradeValueBy(1m);
    }
}
