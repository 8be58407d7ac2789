/*
 * Power card that plays the cast animation and then applies Little_Flame_Power to its owner. The
 * stack count comes from the "Power" dynamic var, and the card lists Fox_Fire as an extra hover
 * tip.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.LocalizationKeys;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Cards;
using Brinovik.BrinovikCode.Cards.Token;

namespace Brinovik.BrinovikCode.Cards.Uncommon
{
  public class Little_Flame : BrinovikCard
  {
    public Little_Flame()
      : base(1, CardType.Power, CardRarity.Uncommon, TargetType.Self)
    {
    }

    public override string PortraitPath => CardPortrait("LittleFlame.png");

    protected override IEnumerable<DynamicVar> CanonicalVars => new DynamicVar[1]
    {
      new DynamicVar("Power", 4M)
    };
    
    protected override IEnumerable<IHoverTip> ExtraHoverTips => new List<IHoverTip> { HoverTipFactory.FromCard<Fox_Fire>(false) };

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
      await CreatureCmd.TriggerAnim(this.Owner.Creature, "Cast", this.Owner.Character.CastAnimDelay);
      // The amount is 4 at base and 6 after the upgrade adds 2.
      int amount = this.DynamicVars["Power"].IntValue;
      await PowerCmd.Apply<Powers.Little_Flame_Power>(choiceContext, this.Owner.Creature, amount, this.Owner.Creature, this);
    }
    /// <summary>
    /// The upgrade changes only the amount of power applied, not the cost or the target.
    /// </summary>
    protected override void OnUpgrade() => this.DynamicVars["Power"].UpgradeValueBy(2M);
  }
}
