using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using Brinovik.BrinovikCode.Extensions;

namespace Brinovik.BrinovikCode.Cards.Token;

/// <summary>
/// Partner of Goki_Thaumaturgy; with it in hand this card hits the target and then every hittable
/// enemy again.
/// </summary>
public class Zenki_Thaumaturgy : BrinovikTokenCard
{
    public Zenki_Thaumaturgy()
        : base(0, CardType.Attack, CardRarity.Token, TargetType.AnyEnemy)
    {
    }

    public override string PortraitPath => BrinovikCard.CardPortrait("ZenkiThaumaturgy.png");

    public override int MaxUpgradeLevel => 0;

    public override IEnumerable<CardKeyword> CanonicalKeywords => new[]
    {
        CardKeyword.Exhaust,
        BrinovikKeyword.VirtualImage
    };

    protected override IEnumerable<DynamicVar> CanonicalVars => new DynamicVar[]
    {
        new DamageVar(25m, DamageProps.card)
    };

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        ArgumentNullException.ThrowIfNull(cardPlay.Target, "cardPlay.Target");

        await BrinovikAnimHelper.PlayMagicAttackAsync(Owner.Creature, 3f);
        // Deals the damage held in the DamageVar, as Goki does, so the card text and the hit match.
        await DamageCmd.Attack(DynamicVars.Damage.BaseValue)
            .FromCard(this)
            .Targeting(cardPlay.Target)
            .WithHitFx("vfx/vfx_attack_slash")
            .Execute(choiceContext);

        // Synergy: if Goki Thaumaturgy in hand, deal 15 damage to all enemies
        bool hasGoki = PileType.Hand.GetPile(Owner).Cards.Any(c => c is Goki_Thaumaturgy);
        if (hasGoki)
        {
            // Snapshot taken after the first hit, so an enemy killed by it is already out of the
            // set.
            var enemies = CombatState.HittableEnemies.ToList();
            foreach (var enemy in enemies)
            {
                // Each enemy gets its own animation and hit, so the primary target is struck a
                // second time for 15, total 40.
                await BrinovikAnimHelper.PlayMagicAttackAsync(Owner.Creature, 3f);
                await DamageCmd.Attack(15m)
                    .FromCard(this)
                    .Targeting(enemy)
                    .WithHitFx("vfx/vfx_attack_slash")
                    .Execute(choiceContext);
                BrinovikAnimHelper.SwitchToIdle();
            }
        }

        await CardPileCmd.RemoveFromCombat(this);
    }
}
