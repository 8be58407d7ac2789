/*
 * Power card that plays the cast animation and then applies Ghost_Storm_Power to its owner, with
 * the stack count taken from the "Power" dynamic var: 3 at base, 4 when upgraded.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.LocalizationKeys;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Cards;

namespace Brinovik.BrinovikCode.Cards.Uncommon
{
  public class Ghost_Storm : BrinovikCard
  {
    public Ghost_Storm()
      : base(1, CardType.Power, CardRarity.Uncommon, TargetType.Self)
    {
    }

    public override string PortraitPath => CardPortrait("GhostStorm.png");

    protected override IEnumerable<DynamicVar> CanonicalVars => new DynamicVar[1]
    {
      new DynamicVar("Power", 3M)
    };

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
      await CreatureCmd.TriggerAnim(this.Owner.Creature, "Cast", this.Owner.Character.CastAnimDelay);
      // The amount is read when the card is played, so any change made to the var before play is
      // used.
      int amount = this.DynamicVars["Power"].IntValue;
      await PowerCmd.Apply<Powers.Ghost_Storm_Power>(choiceContext, this.Owner.Creature, amount, this.Owner.Creature, this);
    }

    protected override void OnUpgrade() => this.DynamicVars["Power"].UpgradeValueBy(1M);
  }
}
