/*
 * Spends the resolved energy X on a single enemy as X slashes at the damage var's value. When X is
 * at least 4, it follows with a second volley of X slashes at a fixed 10 damage. Example: with X =
 * 4 and base damage 8, it deals four hits of 8 and then four hits of 10.
 */
using BaseLib.Abstracts;
using BaseLib.Utils;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.ValueProps;

namespace Brinovik.BrinovikCode.Cards.Rare;

public class Kintoki_Enmaken : BrinovikCard
{
    public Kintoki_Enmaken() : base(0, CardType.Attack, CardRarity.Rare, TargetType.AnyEnemy) { }

    /// <summary>
    /// The constructor sets cost 0, but with an X cost the amount spent comes from
    /// ResolveEnergyXValue instead of a fixed price.
    /// </summary>
    protected override bool HasEnergyCostX => true;

    public override string PortraitPath => CardPortrait("KintokiEnmaken.png");

    protected override IEnumerable<DynamicVar> CanonicalVars =>
        [ new DamageVar(8, DamageProps.card) ];

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay) {
        ArgumentNullException.ThrowIfNull(cardPlay.Target, nameof(cardPlay.Target));
        // With X = 0, neither loop runs and the only effect is the switch back to idle.
        int x = ResolveEnergyXValue();
        int baseDamage = DynamicVars.Damage.IntValue;

        // Part 1: Hit X times for base damage, with slash VFX and anim speed 3
        for (int i = 0; i < x; i++) {
            await BrinovikAnimHelper.PlayAttackAsync(Owner.Creature, 3.0f);
            await DamageCmd.Attack(baseDamage)
                .FromCard(this)
                .Targeting(cardPlay.Target)
                .WithHitFx("vfx/vfx_attack_slash", null, null)
                .Execute(choiceContext);
        }

        // Part 2 (X >= 4): Hit X times for 10 damage, anim speed 3
        if (x >= 4) {
            for (int i = 0; i < x; i++) {
                await BrinovikAnimHelper.PlayAttackAsync(Owner.Creature, 3.0f);
                // This 10 is fixed and is not changed by upgrades; only the first volley reads the
                // damage var.
                await DamageCmd.Attack(10)
                    .FromCard(this)
                    .Targeting(cardPlay.Target)
                    .WithHitFx("vfx/vfx_attack_slash", null, null)
                    .Execute(choiceContext);
            }
        }
        BrinovikAnimHelper.SwitchToIdle();
    }

    protected override void OnUpgrade() {
        // Raises the first volley's damage from 8 to 11 per hit.
        DynamicVars.Damage.UpgradeValueBy(3);
    }
}
