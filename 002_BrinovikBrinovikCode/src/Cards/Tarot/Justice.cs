/*
 * A zero-cost token attack that hits one chosen enemy once for each status card its owner holds
 * outside the exhaust pile, then removes itself from combat. The hit count comes from a calculated
 * variable whose multiplier is the count from GetStatuses. OnPlay reads that same variable back
 * through the shared key, so the card text and the played hits follow one rule.
 */
using System.Threading.Tasks;
using Brinovik.BrinovikCode.Extensions;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.ValueProps;
using System.Collections.Generic;
using System.Linq;

namespace Brinovik.BrinovikCode.Cards.Tarot;

/// <summary>
/// 正义
/// [攻击]
/// [虚影]
/// • 造成3点伤害，次数等于不在消耗堆中的[状态]牌数量。
/// </summary>
public class Justice : TarotCard
{
    /// <summary>
    /// This key names the calculated variable when it is registered and again when OnPlay looks it
    /// up, so both places must use the same string.
    /// </summary>
    private const string _calculatedHitsKey = "CalculatedHits";

    public Justice() : base(0, CardType.Attack, CardRarity.Token, TargetType.AnyEnemy)
    {
    }

    public override string PortraitPath => CardPortrait("Justice.png");

    public override int MaxUpgradeLevel => 0;

    public override IEnumerable<CardKeyword> CanonicalKeywords => new List<CardKeyword> 
    { 
        BrinovikKeyword.VirtualImage
    };

    protected override IEnumerable<DynamicVar> CanonicalVars => new List<DynamicVar>
    {
        new DamageVar(3, ValueProp.Move),
        new CalculationBaseVar(0m),
        new CalculationExtraVar(1m),
        new CalculatedVar(_calculatedHitsKey).WithMultiplier((card, _) =>
        {
            // The multiplier is the live number of status cards outside the exhaust pile. For
            // example, two in the draw pile and one in hand give 3.
            var statusCount = GetStatuses(card.Owner).Count();
            return statusCount;
        })
    };

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // With no target, the early return skips the hits and also skips RemoveFromCombat.
        if (cardPlay.Target == null)
        {
            return;
        }

        // The cast to int drops any fraction. Zero status cards give zero loop passes, so no
        // damage is dealt, but the card is still removed.
        var statusCount = (int)((CalculatedVar)DynamicVars[_calculatedHitsKey]).Calculate(cardPlay.Target);

        for (var i = 0; i < statusCount; i++)
        {
            // Each hit plays its own attack animation before its damage, so three statuses run
            // three animate-then-damage pairs in order.
            await BrinovikAnimHelper.PlayAttackAsync(Owner.Creature, 3.0f);

            await DamageCmd.Attack(DynamicVars.Damage.BaseValue)
                .Targeting(cardPlay.Target)
                .FromCard(this)
                .Execute(choiceContext);
        }

        BrinovikAnimHelper.SwitchToIdle();

        await CardPileCmd.RemoveFromCombat(this);
    }

    private static IEnumerable<CardModel> GetStatuses(MegaCrit.Sts2.Core.Entities.Players.Player owner)
    {
        // Each card in the owner's combat state is checked by type and by the pile it is in now.
        // Status cards in any pile except exhaust are counted.
        return owner.PlayerCombatState.AllCards.Where(c => c.Type == CardType.Status && c.Pile.Type != PileType.Exhaust);
    }
}
