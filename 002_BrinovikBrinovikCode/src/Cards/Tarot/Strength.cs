/*
 * A zero-cost token attack that plays the attack animation, deals a single hit of the card's
 * damage value to the chosen enemy, returns the animation to idle, and then removes itself from
 * combat.
 */
using System.Threading.Tasks;
using Brinovik.BrinovikCode.Extensions;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.ValueProps;

namespace Brinovik.BrinovikCode.Cards.Tarot;

/// <summary>
/// 力量
/// [攻击]
/// [虚影]
/// • 造成22点伤害。
/// </summary>
public class Strength : TarotCard
{
    public Strength() : base(0, CardType.Attack, CardRarity.Token, TargetType.AnyEnemy)
    {
    }

    public override string PortraitPath => CardPortrait("Strength.png");

    public override int MaxUpgradeLevel => 0;

    public override IEnumerable<CardKeyword> CanonicalKeywords => new List<CardKeyword> 
    { 
        BrinovikKeyword.VirtualImage
    };

    /// <summary>
    /// The damage value is 22 and is marked as a move.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars => new List<DynamicVar>
    {
        new DamageVar(22m, ValueProp.Move)
    };

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        await BrinovikAnimHelper.PlayAttackAsync(Owner.Creature, 3.0f);

        // BaseValue, 22, is passed directly as one hit.
        await DamageCmd.Attack(DynamicVars.Damage.BaseValue)
            .FromCard(this)
            .Targeting(cardPlay.Target)
            .Execute(choiceContext);

        // The idle switch waits until the damage command has finished.
        BrinovikAnimHelper.SwitchToIdle();

        await CardPileCmd.RemoveFromCombat(this);
    }
}
