/*
 * Skill card that creates one Fox_Fire and one Shikigami_Of_Brinovik and puts both into the
 * owner's hand, Fox_Fire first. The card has no numeric values. Its upgraded state is checked
 * during play, and if set, both generated cards are upgraded before they are added.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.LocalizationKeys;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Cards;
using MegaCrit.Sts2.Core.Nodes.CommonUi;
using Brinovik.BrinovikCode.Cards.Token;

namespace Brinovik.BrinovikCode.Cards.Uncommon
{
  public class Hold_Finger : BrinovikCard
  {
    public Hold_Finger()
      : base(2, CardType.Skill, CardRarity.Uncommon, TargetType.Self)
    {
    }

    public override string PortraitPath => CardPortrait("HoldFinger.png");

    /// <summary>
    /// No values are declared, so the card text and the upgrade have no numbers to change.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars => Array.Empty<DynamicVar>();

    protected override IEnumerable<IHoverTip> ExtraHoverTips => new List<IHoverTip>
    {
      HoverTipFactory.FromCard<Fox_Fire>(false),
      HoverTipFactory.FromCard<Shikigami_Of_Brinovik>(false)
    };

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
      // 创建狐火和式神卡片
      var foxFire = this.CombatState.CreateCard<Fox_Fire>(this.Owner);
      var shikigami = this.CombatState.CreateCard<Shikigami_Of_Brinovik>(this.Owner);
      
      // 如果是升级状态，升级生成的卡片
      if (this.IsUpgraded)
      {
        // The upgrade happens before the cards are added, so they reach the hand already upgraded.
        CardCmd.Upgrade(new List<CardModel> { foxFire, shikigami }, CardPreviewStyle.HorizontalLayout);
      }
      
      // 添加到手牌
      await CardPileCmd.AddGeneratedCardToCombat(foxFire, PileType.Hand, this.Owner);
      await CardPileCmd.AddGeneratedCardToCombat(shikigami, PileType.Hand, this.Owner);
    }
    
    /// <summary>
    /// Left empty on purpose: the upgrade's only effect comes from the IsUpgraded check in OnPlay.
    /// </summary>
    protected override void OnUpgrade() { }
  }
}
