/*
 * Attack card that adds Fox_Fire tokens to the owner's draw pile and hand, then strikes one enemy
 * once for the per-token damage times the number of Fox_Fire in the draw, hand and discard piles.
 * The count is taken only after both pile additions have been awaited, so the new tokens can count
 * toward the total.
 */
using Godot;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.LocalizationKeys;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Cards;
using MegaCrit.Sts2.Core.Nodes.CommonUi;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Nodes.Vfx.Backgrounds;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.ValueProps;
using Brinovik.BrinovikCode.Cards.Token;

namespace Brinovik.BrinovikCode.Cards.Uncommon
{
  public class Fox_Fire_Chain : BrinovikCard
  {
    public Fox_Fire_Chain()
      : base(2, CardType.Attack, CardRarity.Uncommon, TargetType.AnyEnemy)
    {
    }

    public override string PortraitPath => CardPortrait("FoxFireChain.png");

    protected override IEnumerable<DynamicVar> CanonicalVars => new DynamicVar[2]
    {
      new DamageVar(4M, DamageProps.card),
      new CardsVar(1)
    };

    protected override IEnumerable<IHoverTip> ExtraHoverTips => new List<IHoverTip> { HoverTipFactory.FromCard<Fox_Fire>(false) };

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
      // The attack and its effect both need a concrete enemy, so a play without a target fails
      // before anything is created.
      if (cardPlay.Target == null)
        throw new ArgumentNullException("cardPlay.Target");
      
      int addCount = this.DynamicVars.Cards.IntValue;
      int damagePerFox = this.DynamicVars.Damage.IntValue;

      // 创建狐火卡片
      var toDrawCards = new List<CardModel>();
      var toHandCards = new List<CardModel>();
      
      // Each pass makes two separate instances, one per destination pile, so a card model never
      // sits in two piles at once.
      for (int i = 0; i < addCount; i++)
      {
        var toDraw = this.CombatState.CreateCard<Fox_Fire>(this.Owner);
        var toHand = this.CombatState.CreateCard<Fox_Fire>(this.Owner);
        toDrawCards.Add(toDraw);
        toHandCards.Add(toHand);
      }
      
      // 添加抽牌堆
      var resultDraw = await CardPileCmd.AddGeneratedCardsToCombat(toDrawCards, PileType.Draw, this.Owner, CardPilePosition.Bottom);
      // Only the draw-pile batch gets a preview, since those cards would otherwise go into the
      // pile unseen.
      CardCmd.PreviewCardPileAdd(resultDraw, 1.2f, CardPreviewStyle.HorizontalLayout);
      
      // 添加手牌
      var resultHand = await CardPileCmd.AddGeneratedCardsToCombat(toHandCards, PileType.Hand, this.Owner, CardPilePosition.Bottom);
      
      // 计算并伤害（包括抽牌堆、手牌、弃牌堆中的所有狐火）
      var countInDraw = PileType.Draw.GetPile(this.Owner).Cards.Count(c => c is Fox_Fire);
      var countInHand = PileType.Hand.GetPile(this.Owner).Cards.Count(c => c is Fox_Fire);
      var countInDiscard = PileType.Discard.GetPile(this.Owner).Cards.Count(c => c is Fox_Fire);
      // The exhaust pile is not counted. Example at base values, with no other Fox_Fire present
      // and both new tokens landing in their piles: 1 in draw plus 1 in hand makes 2 tokens, so 2
      // × 4 = 8 damage.
      var totalCount = countInDraw + countInHand + countInDiscard;
      
      // With no Fox_Fire found, the animation and the attack are both skipped, so the card deals
      // no damage.
      if (totalCount > 0)
      {
        int totalDamage = totalCount * damagePerFox;
        await BrinovikAnimHelper.PlayAttackAsync(this.Owner.Creature, 3.0f);
        await DamageCmd.Attack((decimal) totalDamage)
          .FromCard(this)
          .Targeting(cardPlay.Target)
          .WithHitFx("vfx/vfx_attack_slash", null, "blunt_attack.mp3")
          .BeforeDamage((Func<Task>) (() =>
          {
            var hitVfx = NGroundFireVfx.Create(cardPlay.Target);
            // The fire sound and scaling apply only when the effect node was created, and the node
            // is attached only while a combat room exists.
            if (hitVfx != null)
            {
              SfxCmd.Play("event:/sfx/characters/attack_fire", 1f);
              hitVfx.Scale = Vector2.One * 0.8f;
              NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(hitVfx);
            }
            return Task.CompletedTask;
          }))
          .Execute(choiceContext);
        // Puts the character back into its idle pose after the attack has finished.
        BrinovikAnimHelper.SwitchToIdle();
      }
    }

    protected override void OnUpgrade()
    {
      // When upgraded, two tokens go to each pile and each token is worth 5 damage.
      this.DynamicVars.Cards.UpgradeValueBy(1M);
      this.DynamicVars.Damage.UpgradeValueBy(1M);
    }
  }
}
