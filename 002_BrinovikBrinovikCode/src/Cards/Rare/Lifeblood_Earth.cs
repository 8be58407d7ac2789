/*
 * Makes the top card of the draw pile free this turn, auto-plays it at the same enemy, and then
 * hits that enemy for the played card's energy cost times 10. Example: a 2-cost top card gives 2 ×
 * 10 = 20 damage, while a 0-cost one gives no follow-up hit.
 */
using BaseLib.Abstracts;
using BaseLib.Utils;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.ValueProps;

namespace Brinovik.BrinovikCode.Cards.Rare;

public class Lifeblood_Earth : BrinovikCard
{
    public Lifeblood_Earth() : base(1, CardType.Attack, CardRarity.Rare, TargetType.AnyEnemy) { }

    public override string PortraitPath => CardPortrait("LifebloodEarth.png");

    protected override IEnumerable<DynamicVar> CanonicalVars =>
        [ new DamageVar(10, DamageProps.card) ];

    protected override IEnumerable<IHoverTip> ExtraHoverTips => [EnergyHoverTip];

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay) {
        ArgumentNullException.ThrowIfNull(cardPlay.Target, nameof(cardPlay.Target));

        var drawPile = PileType.Draw.GetPile(Owner);
        var topCard = drawPile.Cards.FirstOrDefault();
        // If the draw pile is empty, the card does nothing at all.
        if (topCard == null) return;

        topCard.SetToFreeThisTurn();
        await CardCmd.AutoPlay(choiceContext, topCard, cardPlay.Target);

        // The cost is read after the auto-play has finished.
        int cost = topCard.EnergyCost.GetResolved();
        int damagePerCost = DynamicVars.Damage.IntValue;
        int totalDamage = cost * damagePerCost;

        // A total of zero or less skips both the animation and the hit.
        if (totalDamage > 0) {
            await BrinovikAnimHelper.PlayAttackAsync(Owner.Creature, 3.0f);
            await DamageCmd.Attack(totalDamage)
                .FromCard(this)
                .Targeting(cardPlay.Target)
                .WithHitFx("vfx/vfx_attack_blunt", null, "blunt_attack.mp3")
                .Execute(choiceContext);
            BrinovikAnimHelper.SwitchToIdle();
        }
    }

    protected override void OnUpgrade() {
        // Lowers this card's cost from 1 to 0; the per-cost damage stays at 10.
        EnergyCost.UpgradeBy(-1);
    }
}
