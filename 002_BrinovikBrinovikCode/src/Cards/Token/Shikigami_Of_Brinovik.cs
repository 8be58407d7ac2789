/*
 * A two-cost token attack that hits one enemy for 10, or 15 once upgraded, and then removes itself
 * from combat. It also has a BeforeHandDraw hook that grants its owner 1 energy. That energy comes
 * from the hook and not from OnPlay, so playing the card does not grant any energy itself.
 */
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using Brinovik.BrinovikCode.Extensions;

namespace Brinovik.BrinovikCode.Cards.Token;

public class Shikigami_Of_Brinovik : BrinovikTokenCard
{
    public Shikigami_Of_Brinovik()
        : base(2, CardType.Attack, CardRarity.Token, TargetType.AnyEnemy)
    {
    }

    public override string PortraitPath => BrinovikCard.CardPortrait("ShikigamiOfBrinovik.png");

    protected override IEnumerable<DynamicVar> CanonicalVars => new DynamicVar[]
    {
        new DamageVar(10m, DamageProps.card),
        new EnergyVar(1)
    };

    public override IEnumerable<CardKeyword> CanonicalKeywords => new[]
    {
        CardKeyword.Exhaust,
        BrinovikKeyword.VirtualImage
    };

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        await BrinovikAnimHelper.PlayAttackAsync(Owner.Creature, 3f);
        await DamageCmd.Attack(DynamicVars.Damage.BaseValue)
            .FromCard(this)
            .Targeting(cardPlay.Target)
            .Execute(choiceContext);
        BrinovikAnimHelper.SwitchToIdle();
        await CardPileCmd.RemoveFromCombat(this);
    }

    /// <summary>
    /// Runs for any player's hand draw; only the owner's own draw gives energy.
    /// </summary>
    public override async Task BeforeHandDraw(Player player, PlayerChoiceContext choiceContext, ICombatState combatState)
    {
        if (player != Owner) return;
        // The amount is read from the EnergyVar, so changing that var changes the gain. At its
        // base value it is 1 per owner hand draw.
        await PlayerCmd.GainEnergy(DynamicVars.Energy.IntValue, Owner);
    }

    protected override void OnUpgrade()
    {
        // Base 10 plus 5 gives 15, while the energy amount is not upgraded.
        DynamicVars.Damage.UpgradeValueBy(5m);
    }
}
