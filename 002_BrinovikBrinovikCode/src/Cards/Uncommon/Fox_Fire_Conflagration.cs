/*
 * Power card that applies one stack of FoxfireConflagrationPower to its owner and then puts
 * Fox_Fire tokens straight into the hand. The power is applied before any token is generated, and
 * the tokens are added one at a time with a short scaled pause between them.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.LocalizationKeys;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Cards;
using MegaCrit.Sts2.Core.Models.Characters;
using MegaCrit.Sts2.Core.ValueProps;
using Brinovik.BrinovikCode.Cards.Token;
using Brinovik.BrinovikCode.Extensions;
using Brinovik.BrinovikCode.Powers;

namespace Brinovik.BrinovikCode.Cards.Uncommon
{
  public class Fox_Fire_Conflagration : BrinovikCard
  {
    public Fox_Fire_Conflagration()
      : base(2, CardType.Power, CardRarity.Uncommon, TargetType.Self)
    {
    }

    public override string PortraitPath => CardPortrait("FoxFireConflagration.png");

    protected override IEnumerable<DynamicVar> CanonicalVars => new DynamicVar[1]
    {
       new CardsVar(1)
    };

    protected override IEnumerable<IHoverTip> ExtraHoverTips => new List<IHoverTip> { HoverTipFactory.FromCard<Fox_Fire>(false) };

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
      await CreatureCmd.TriggerAnim(this.Owner.Creature, "Cast", this.Owner.Character.CastAnimDelay);
      await PowerCmd.Apply<FoxfireConflagrationPower>(choiceContext, this.Owner.Creature, 1M, this.Owner.Creature, this);
      // 直接将狐火加入手牌
      int count = this.DynamicVars.Cards.IntValue;
      // The loop runs once per CardsVar point: 1 token at base, 2 when upgraded.
      for (int i = 0; i < count; i++)
      {
        Fox_Fire foxFire = this.CombatState.CreateCard<Fox_Fire>(this.Owner);
        await CardPileCmd.AddGeneratedCardToCombat(foxFire, PileType.Hand, this.Owner);
        // The pause after each addition spaces the tokens out, so they show up one after another
        // rather than all at once.
        await Cmd.CustomScaledWait(0.1f, 0.2f);
      }
    }
    
    /// <summary>
    /// Only the token count improves on upgrade; the power is still applied with 1 stack.
    /// </summary>
    protected override void OnUpgrade() => this.DynamicVars.Cards.UpgradeValueBy(1M);
  }
}
