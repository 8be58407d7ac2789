/*
 * A counter power that links damage, the ManaConstants resource and a mark. Mltx cards played by
 * the owner deal more powered attack damage per stack. When they damage an enemy, they put one
 * Mlcjxtnlbj mark on it. Enemies carrying marks deal the owner less damage. At the end of each of
 * the owner's side turns it grants mana per stack. It removes itself when the owner's player plays
 * a Yqtx card or when an Mlyq power on the owner increases.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.Keywords;
using STS2RitsuLib.Combat.SecondaryResources;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Powers
{
    [RegisterPower]
    public class Mlcjxtnl : ModPowerTemplate
    {
        public override PowerType Type => PowerType.Buff;
        public override PowerStackType StackType => PowerStackType.Counter;

        private static readonly decimal DamageMultiplierPerStack = 0.05m;
        
        private static readonly decimal DamageReductionPerMarkStack = 0.05m;
        
        private const int ManaGainAmountPerStack = 3;
        
        public override PowerAssetProfile AssetProfile => new(
            PowerIconPath: "res://EVREVEL/ui/powers/mlcjxtnl.png",
            BigPowerIconPath: "res://EVREVEL/ui/powers/mlcjxtnl.png"
        );
        
        /// <summary>
        /// Returns a single factor. The outgoing branch is checked first, so the mark reduction
        /// applies only where the owner is the target and not also the dealer. With 3 stacks, a
        /// qualifying attack gets 1 + 3 × 0.05 = 1.15. An enemy with 4 marks hits the owner at 1 −
        /// 4 × 0.05 = 0.8.
        /// </summary>
        public override decimal ModifyDamageMultiplicative(Creature? target, decimal amount, ValueProp props, Creature? dealer, CardModel? cardSource, CardPlay? cardPlay)
        {
            if (dealer == Owner)
            {
                if (cardSource?.CanonicalKeywords?.Contains(MyKeywords.Mltx) == true
                    && props.IsPoweredAttack())
                {
                    return (1m + Amount * DamageMultiplierPerStack);
                }
            }
            
            if (target == Owner && dealer != null && dealer.Side == MegaCrit.Sts2.Core.Combat.CombatSide.Enemy)
            {
                var markPower = dealer.GetPower<Mlcjxtnlbj>();
                if (markPower != null && markPower.Amount > 0)
                {
                    // Nothing bounds this value: 20 marks give a factor of 0, and more marks give
                    // a negative one.
                    decimal reduction = markPower.Amount * DamageReductionPerMarkStack;
                    return 1m - reduction;
                }
            }
            
            return 1m;
        }
        
        public override async Task AfterSideTurnEnd(PlayerChoiceContext choiceContext, MegaCrit.Sts2.Core.Combat.CombatSide side, IEnumerable<Creature> participants)
        {
            if (side != Owner.Side) return;
            
            var stacks = Amount;
            if (stacks <= 0) return;
            
            // Example: 2 stacks yield 2 × 3 = 6 mana.
            int totalManaGain = stacks * ManaGainAmountPerStack;
            
            await ManaConstants.GainMana(Owner.Player, totalManaGain);
        }
        
        public override async Task AfterDamageGiven(PlayerChoiceContext choiceContext, Creature? dealer, MegaCrit.Sts2.Core.Entities.Creatures.DamageResult result, ValueProp props, Creature? target, CardModel? cardSource)
        {
            if (dealer != Owner) return;
            
            if (cardSource == null) return;
            
            if (cardSource.CanonicalKeywords == null || !cardSource.CanonicalKeywords.Contains(MyKeywords.Mltx)) return;
            
            if (target.Side != MegaCrit.Sts2.Core.Combat.CombatSide.Enemy) return;
            
            // One mark is applied per damage event, however much damage was dealt.
            await PowerCmd.Apply<Mlcjxtnlbj>(choiceContext, target, 1m, Owner, cardSource);
        }
        
        public override async Task AfterCardPlayed(PlayerChoiceContext choiceContext, MegaCrit.Sts2.Core.Entities.Cards.CardPlay cardPlay)
        {
            if (cardPlay.Card.Owner != Owner.Player) return;
            
            var card = cardPlay.Card;
            if (card.CanonicalKeywords != null && card.CanonicalKeywords.Contains(MyKeywords.Yqtx))
            {
                await PowerCmd.Remove(this);
            }
        }
        
        public override async Task AfterPowerAmountChanged(PlayerChoiceContext choiceContext, PowerModel power, decimal amount, Creature? applier, CardModel? cardSource)
        {
            // Only an increase counts. An Mlyq change with a zero or negative amount leaves this
            // power in place.
            if (amount > 0 && power is Mlyq && power.Owner == Owner)
            {
                await PowerCmd.Remove(this);
            }
        }
    }
}
