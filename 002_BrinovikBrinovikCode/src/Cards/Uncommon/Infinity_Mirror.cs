/*
 * Attack card that hits every hittable enemy with a separate attack and then applies Weak to each
 * of them. It carries the Automatic keyword. Through BeforeHandDraw, it plays itself with no
 * target whenever it sits in its owner's exhaust pile as that owner's hand draw begins.
 */
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.LocalizationKeys;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Cards;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.ValueProps;
using Brinovik.BrinovikCode.Extensions;

namespace Brinovik.BrinovikCode.Cards.Uncommon
{
  public class Infinity_Mirror : BrinovikCard
  {
    public Infinity_Mirror()
      : base(2, CardType.Attack, CardRarity.Uncommon, TargetType.AllEnemies)
    {
    }

    public override string PortraitPath => CardPortrait("InfinityMirror.png");

    protected override IEnumerable<DynamicVar> CanonicalVars => new DynamicVar[2]
    {
      new DamageVar(8M, DamageProps.card),
      new PowerVar<WeakPower>(1M)
    };

    protected override IEnumerable<IHoverTip> ExtraHoverTips => new List<IHoverTip> { HoverTipFactory.FromPower<WeakPower>() };
    
    public override IEnumerable<CardKeyword> CanonicalKeywords => [BrinovikKeyword.Automatic];

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
      // 对每个敌人造成伤害
      int damage = this.DynamicVars.Damage.IntValue;
      // The enemy list is copied once, so the damage loop and the Weak loop both work through the
      // same set of creatures.
      List<Creature> enemies = this.CombatState.HittableEnemies.ToList();
      
      foreach (var enemy in enemies)
      {
        // The animation runs for each enemy separately, and the character returns to idle after
        // each hit, so three enemies mean three full attack cycles.
        await BrinovikAnimHelper.PlayMagicAttackAsync(this.Owner.Creature, 3.0f);
        await DamageCmd.Attack((decimal) damage)
          .FromCard(this)
          .Targeting(enemy)
          .WithHitFx("vfx/vfx_attack_slash")
          .Execute(choiceContext);
        BrinovikAnimHelper.SwitchToIdle();
      }
      
      // 给予所有敌人虚弱
      int weakAmount = this.DynamicVars["WeakPower"].IntValue;
      // With an empty list, the method returns without applying Weak.
      if (enemies.Count <= 0) return;
      foreach (var enemy in enemies)
      {
        // Each enemy gets the Weak amount from the "WeakPower" var, which is 1.
        await PowerCmd.Apply<WeakPower>(choiceContext, enemy, weakAmount, this.Owner.Creature, this);
      }
    }
    public override async Task BeforeHandDraw(Player player, PlayerChoiceContext choiceContext, ICombatState combatState)
    {
      // Three checks must all pass: the card is in a pile, that pile is the exhaust pile, and the
      // drawing player is the owner. This limits the auto-play to this card's owner while the card
      // is exhausted.
      if (this.Pile != null && this.Pile.Type == PileType.Exhaust && player == this.Owner)
        await CardCmd.AutoPlay(choiceContext, this, null, AutoPlayType.Default);
    }
    /// <summary>
    /// The upgrade raises damage per enemy from 8 to 11; Weak stays at 1.
    /// </summary>
    protected override void OnUpgrade() => this.DynamicVars.Damage.UpgradeValueBy(3M);
  }
}
