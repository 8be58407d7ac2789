/*
 * Plays the attack animation, hits the chosen enemy for the card's damage (4, or 6 once upgraded),
 * puts the animation back to idle, then takes the card out of combat, which is how this
 * VirtualImage token keeps its keyword's rule.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using Brinovik.BrinovikCode.Extensions;

namespace Brinovik.BrinovikCode.Cards.Token;

/// <summary>
/// 投掷符咒：the amulet Amulet_Creation_Technique puts at the bottom of the draw pile; thrown at one
/// enemy for its DamageVar, then it leaves the combat.
/// </summary>
public class Amulet_Throwing : BrinovikTokenCard
{
    public Amulet_Throwing()
        : base(0, CardType.Attack, CardRarity.Token, TargetType.AnyEnemy)
    {
    }

    public override string PortraitPath => BrinovikCard.CardPortrait("AmuletThrowing.png");

    public override IEnumerable<CardKeyword> CanonicalKeywords => [BrinovikKeyword.VirtualImage];

    protected override IEnumerable<DynamicVar> CanonicalVars => new DynamicVar[]
    {
        new DamageVar(4m, DamageProps.card)
    };

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        await BrinovikAnimHelper.PlayAttackAsync(Owner.Creature, 3f);
        // Takes BaseValue straight from the Damage var, so a fresh card hits for 4 before whatever
        // the attack command itself adds.
        await DamageCmd.Attack(DynamicVars.Damage.BaseValue)
            .FromCard(this)
            .Targeting(cardPlay.Target)
            .Execute(choiceContext);
        BrinovikAnimHelper.SwitchToIdle();
        // Removal comes after the damage and the idle switch, so the hit lands even though the
        // card is gone afterwards.
        await CardPileCmd.RemoveFromCombat(this);
    }

    protected override void OnUpgrade()
    {
        // One upgrade level takes the base damage from 4 to 6.
        DynamicVars.Damage.UpgradeValueBy(2m);
    }
}
