/*
 * A zero-cost token attack that hits one enemy for 25 with a slash effect. If a Zenki_Thaumaturgy
 * is in the owner's hand, it then lowers every hittable enemy's Strength by 3, and finally it
 * removes itself from combat. The Zenki check happens after the hit, so only whether Zenki is in
 * hand at that moment counts.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models.Powers;
using Brinovik.BrinovikCode.Extensions;

namespace Brinovik.BrinovikCode.Cards.Token;

public class Goki_Thaumaturgy : BrinovikTokenCard
{
    public Goki_Thaumaturgy()
        : base(0, CardType.Attack, CardRarity.Token, TargetType.AnyEnemy)
    {
    }

    public override string PortraitPath => BrinovikCard.CardPortrait("GokiThaumaturgy.png");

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
        // A missing target throws here, before the animation or any damage starts.
        ArgumentNullException.ThrowIfNull(cardPlay.Target, "cardPlay.Target");

        await BrinovikAnimHelper.PlayMagicAttackAsync(Owner.Creature, 3f);
        // Deals the damage held in the DamageVar, so the card text value and the actual hit match.
        await DamageCmd.Attack(DynamicVars.Damage.BaseValue)
            .FromCard(this)
            .Targeting(cardPlay.Target)
            .WithHitFx("vfx/vfx_attack_slash")
            .Execute(choiceContext);
        BrinovikAnimHelper.SwitchToIdle();

        // Synergy: if Zenki Thaumaturgy in hand, apply -3 Strength to all enemies
        bool hasZenki = PileType.Hand.GetPile(Owner).Cards.Any(c => c is Zenki_Thaumaturgy);
        if (hasZenki)
        {
            // The enemy list is copied first, so the loop works on a fixed set while each power
            // application is awaited. With two enemies, each ends up with 3 less Strength, applied
            // with the owner's creature as the source and this card as the cause.
            var enemies = CombatState.HittableEnemies.ToList();
            foreach (var enemy in enemies)
            {
                await PowerCmd.Apply<StrengthPower>(choiceContext, enemy, -3m, Owner.Creature, this);
            }
        }

        await CardPileCmd.RemoveFromCombat(this);
    }
}
