/*
 * Attack that hits one enemy for 12 damage (16 upgraded), then adds one random status card to the
 * owner's hand. Damage runs between the attack animation and the return to idle. The status card
 * is picked from every ModelDb status that allows in-combat generation, using the run's combat
 * card generation RNG.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Factories;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.ValueProps;

namespace Brinovik.BrinovikCode.Cards.Uncommon;

/// <summary>
/// 铺铺那啵啵（Booyaka Pasubasu）：攻击 12（升级 16），然后从随机状态牌池将一张状态牌加入手牌。
/// </summary>
public class Boroporarapass : BrinovikCard
{
    public Boroporarapass() : base(
        cost: 1,
        type: CardType.Attack,
        rarity: CardRarity.Uncommon,
        target: TargetType.AnyEnemy)
    {
    }

    public override string PortraitPath => CardPortrait("Boroporarapass.png");

    protected override IEnumerable<DynamicVar> CanonicalVars => new DynamicVar[]
    {
        new DamageVar(12m, DamageProps.card)
    };

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // A single-target attack needs a chosen enemy; playing it without one throws before any
        // animation or damage.
        ArgumentNullException.ThrowIfNull(cardPlay.Target, nameof(cardPlay.Target));

        await BrinovikAnimHelper.PlayAttackAsync(Owner.Creature, duration: 3f);

        await DamageCmd
            .Attack(DynamicVars.Damage.IntValue)
            .FromCard(this)
            .Targeting(cardPlay.Target)
            .WithHitFx("vfx/vfx_attack_slash")
            .Execute(choiceContext);

        BrinovikAnimHelper.SwitchToIdle();

        // Cards that set CanBeGeneratedInCombat to false are dropped here even when their rarity
        // is Status.
        var allStatusCards = ModelDb.AllCards
            .Where(c => c.Rarity == CardRarity.Status && c.CanBeGeneratedInCombat)
            .ToList();
            // 获取所有可以在战斗中产生的状态牌

        if (allStatusCards.Count > 0)
        {
            // Asks for one distinct card; FirstOrDefault and the null check below cover an empty
            // result, so nothing is added in that case.
            var randomStatus = CardFactory
                .GetDistinctForCombat(
                    Owner,
                    allStatusCards,
                    count: 1,
                    Owner.RunState.Rng.CombatCardGeneration)
                .FirstOrDefault();

            if (randomStatus != null)
            {
                await CardPileCmd.AddGeneratedCardToCombat(
                    randomStatus,
                    PileType.Hand,
                    Owner,
                    CardPilePosition.Bottom);
            }
        }
    }

    protected override void OnUpgrade()
    {
        DynamicVars.Damage.UpgradeValueBy(4m);
    }
}
