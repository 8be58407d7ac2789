// Replacement for the STS2RitsuLib mod framework: per-hit attack hooks, hand size modifiers and custom target types.
using MegaCrit.Sts2.Core.Commands.Builders;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Hooks;
using MegaCrit.Sts2.Core.Models;

namespace STS2RitsuLib.Combat.AttackHits
{
    /// <summary>One hit of an attack; a listener may set Damage before the hit lands.</summary>
    public class AttackHitContext(AttackHit hit)
    {
        public AttackHit Hit { get; } = hit;
        public CardModel? CardSource => Hit.Command.Card;

        public decimal Damage
        {
            get => Hit.Damage;
            set => Hit.Damage = value;
        }
    }

    public interface IAttackHitHookListener
    {
        Task BeforeAttackHit(AttackHitContext context);
        Task AfterAttackHit(AttackHitContext context);
    }

    internal static class AttackHitRuntime
    {
        internal static void Install()
        {
            AttackCommand.BeforeHitHandlers.Add(hit => Each(hit, (l, c) => l.BeforeAttackHit(c)));
            AttackCommand.AfterHitHandlers.Add(hit => Each(hit, (l, c) => l.AfterAttackHit(c)));
        }

        /// <summary>Every listener in the fight, and the attacking card (also while it is in the play pile).</summary>
        private static async Task Each(AttackHit hit, Func<IAttackHitHookListener, AttackHitContext, Task> call)
        {
            var combat = hit.Command.Attacker?.CombatState;
            var listeners = (combat == null ? [] : Hook.Listeners(combat)).OfType<IAttackHitHookListener>().ToList();
            if (hit.Command.Card is IAttackHitHookListener card && !listeners.Contains(card)) listeners.Add(card);
            var context = new AttackHitContext(hit);
            foreach (var listener in listeners) await call(listener, context);
        }
    }
}

namespace STS2RitsuLib.Combat.HandSize
{
    public interface IMaxHandSizeModifier
    {
        int ModifyMaxHandSize(Player? player, int currentMaxHandSize);
    }

    internal static class MaxHandSizeRuntime
    {
        internal static int Modify(Player player, int size) =>
            Hook.ListenersFor(player).OfType<IMaxHandSizeModifier>().Aggregate(size, (s, m) => m.ModifyMaxHandSize(player, s));
    }
}

namespace STS2RitsuLib.Combat.CardTargeting
{
    public static class CustomTargetType
    {
        /// <summary>Any living creature: the player, an ally or an enemy.</summary>
        public const TargetType Anyone = (TargetType)1001;

        /// <summary>The host's target rule for the framework's types.</summary>
        internal static bool? Fits(TargetType type, MegaCrit.Sts2.Core.Entities.Creatures.Creature target) =>
            type == Anyone ? target.IsAlive : null;
    }
}
