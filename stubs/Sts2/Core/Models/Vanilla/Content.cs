// Stand-in for the host game: the built-in cards, pools, character, monsters, potions, relics and act the mods name. Plain models.
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Potions;
using MegaCrit.Sts2.Core.Entities.Relics;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models.CardPools;
using MegaCrit.Sts2.Core.Models.Cards;
using MegaCrit.Sts2.Core.MonsterMoves.Intents;
using MegaCrit.Sts2.Core.MonsterMoves.MonsterMoveStateMachine;
using MoveMachine = MegaCrit.Sts2.Core.MonsterMoves.MonsterMoveStateMachine.MonsterMoveStateMachine;
using MegaCrit.Sts2.Core.ValueProps;

namespace MegaCrit.Sts2.Core.Models.CardPools
{
    public class IroncladCardPool : CardPoolModel;
    public class SilentCardPool : CardPoolModel;
    public class DefectCardPool : CardPoolModel;
    public class RegentCardPool : CardPoolModel;
    public class NecrobinderCardPool : CardPoolModel;
    public class StatusCardPool : CardPoolModel;
    public class ColorlessCardPool : CardPoolModel;
}

namespace MegaCrit.Sts2.Core.Models.Cards
{
    /// <summary>A plain attack: deals its damage to the target.</summary>
    public abstract class PlainStrike() : CardModel(1, CardType.Attack, CardRarity.Common, TargetType.AnyEnemy)
    {
        protected override IEnumerable<DynamicVar> CanonicalVars => [new DamageVar(6, ValueProp.Move)];

        protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay) =>
            await DamageCmd.Attack(DynamicVars.Damage.BaseValue).FromCard(this, cardPlay).Targeting(cardPlay.Target!).Execute(choiceContext);

        protected override void OnUpgrade() => DynamicVars.Damage.UpgradeValueBy(3);
    }

    [VanillaPool(typeof(IroncladCardPool))] public class StrikeIronclad : PlainStrike;
    [VanillaPool(typeof(SilentCardPool))] public class StrikeSilent : PlainStrike;
    [VanillaPool(typeof(DefectCardPool))] public class StrikeDefect : PlainStrike;
    [VanillaPool(typeof(RegentCardPool))] public class StrikeRegent : PlainStrike;
    [VanillaPool(typeof(NecrobinderCardPool))] public class StrikeNecrobinder : PlainStrike;

    /// <summary>A plain basic skill (each class pool's starter): gains its block.</summary>
    public abstract class PlainDefend() : CardModel(1, CardType.Skill, CardRarity.Basic, TargetType.Self)
    {
        protected override IEnumerable<DynamicVar> CanonicalVars => [new BlockVar(5, ValueProp.Move)];

        protected override Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay) =>
            CreatureCmd.GainBlock(Owner!.Creature, DynamicVars.Block, cardPlay);

        protected override void OnUpgrade() => DynamicVars.Block.UpgradeValueBy(3);
    }

    [VanillaPool(typeof(IroncladCardPool))] public class DefendIronclad : PlainDefend;
    [VanillaPool(typeof(SilentCardPool))] public class DefendSilent : PlainDefend;
    [VanillaPool(typeof(DefectCardPool))] public class DefendDefect : PlainDefend;
    [VanillaPool(typeof(RegentCardPool))] public class DefendRegent : PlainDefend;
    [VanillaPool(typeof(NecrobinderCardPool))] public class DefendNecrobinder : PlainDefend;

    [VanillaPool(typeof(ColorlessCardPool))]
    public class Bravery() : CardModel(0, CardType.Skill, CardRarity.Token, TargetType.Self)
    {
        public override IEnumerable<CardKeyword> CanonicalKeywords => [CardKeyword.Exhaust];
    }

    [VanillaPool(typeof(StatusCardPool))]
    public class Dazed() : CardModel(-1, CardType.Status, CardRarity.Status, TargetType.None)
    {
        public override IEnumerable<CardKeyword> CanonicalKeywords => [CardKeyword.Unplayable, CardKeyword.Ethereal];
    }

    [VanillaPool(typeof(StatusCardPool))]
    public class Enthralled() : CardModel(-1, CardType.Curse, CardRarity.Curse, TargetType.None)
    {
        public override IEnumerable<CardKeyword> CanonicalKeywords => [CardKeyword.Unplayable];
    }
}

namespace MegaCrit.Sts2.Core.Models.Characters
{
    public class Ironclad : CharacterModel
    {
        public override int StartingHp => 80;
        public override CardPoolModel CardPool => ModelDb.CardPool<IroncladCardPool>();
        public override RelicPoolModel RelicPool => ModelDb.Get<Relics.IroncladRelicPool>();
        public override PotionPoolModel PotionPool => ModelDb.Get<Potions.SharedPotionPool>();
        /// <summary>
        /// This stub's starting deck is five Strikes and nothing else, unlike the game's Ironclad,
        /// whose starting deck also holds Defends and Bash.
        /// </summary>
        public override IEnumerable<CardModel> StartingDeck => Enumerable.Repeat<CardModel>(ModelDb.Card<StrikeIronclad>(), 5);
    }
}

namespace MegaCrit.Sts2.Core.Models.Relics
{
    public class IroncladRelicPool : RelicPoolModel;

    public abstract class PlainRelic(RelicRarity rarity) : RelicModel
    {
        public override RelicRarity Rarity { get; } = rarity;
    }

    /// <summary>Caps the HP lost per turn (MaxHpLoss).</summary>
    public class BeatingRemnant() : PlainRelic(RelicRarity.Rare)
    {
        private decimal _damageReceivedThisTurn;

        protected override IEnumerable<DynamicVar> CanonicalVars => [new DynamicVar("MaxHpLoss", 20m)];

        public override decimal ModifyHpLostAfterOsty(Creature target, decimal amount, ValueProp props, Creature? dealer, CardModel? cardSource)
        {
            if (target != Owner.Creature) return amount;
            var allowed = Math.Max(0m, Math.Min(amount, DynamicVars["MaxHpLoss"].BaseValue - _damageReceivedThisTurn));
            _damageReceivedThisTurn += allowed;
            return allowed;
        }

        public override Task AfterSideTurnStart(CombatSide side, IReadOnlyList<Creature> participants, ICombatState combatState)
        {
            if (side == CombatSide.Player) _damageReceivedThisTurn = 0m;
            return Task.CompletedTask;
        }
    }

    /// <summary>Lowers each HP loss by HpLossReduction.</summary>
    public class TungstenRod() : PlainRelic(RelicRarity.Rare)
    {
        protected override IEnumerable<DynamicVar> CanonicalVars => [new DynamicVar("HpLossReduction", 1m)];

        public override decimal ModifyHpLostAfterOsty(Creature target, decimal amount, ValueProp props, Creature? dealer, CardModel? cardSource) =>
            target == Owner.Creature ? Math.Max(0m, amount - DynamicVars["HpLossReduction"].BaseValue) : amount;
    }

    /// <summary>On pickup the owner's first deck card with a transcendence (a rule a framework added gives one) becomes it.</summary>
    public class ArchaicTooth() : PlainRelic(RelicRarity.Ancient)
    {
        /// <summary>Rules a framework adds: a card → the canonical card it transcends into, or null.</summary>
        public static List<Func<CardModel, CardModel?>> Transcendences { get; } = [];

        public override async Task AfterObtained()
        {
            foreach (var card in Owner.Deck.Cards.ToList())
            {
                if (Transcendences.Select(rule => rule(card)).FirstOrDefault(c => c != null) is not { } into) continue;
                await CardCmd.Transform(card, card.CardScope.CreateCard(into, Owner));
                return;
            }
        }
    }

    /// <summary>On pickup the owner's first starter relic with a refinement (a rule a framework added gives one) is replaced by it.</summary>
    public class TouchOfOrobas() : PlainRelic(RelicRarity.Ancient)
    {
        /// <summary>Rules a framework adds: a relic → the canonical relic it is refined into, or null.</summary>
        public static List<Func<RelicModel, RelicModel?>> Refinements { get; } = [];

        public override async Task AfterObtained()
        {
            foreach (var relic in Owner.Relics.Where(r => r.Rarity == RelicRarity.Starter).ToList())
            {
                if (Refinements.Select(rule => rule(relic)).FirstOrDefault(r => r != null) is not { } into) continue;
                await RelicCmd.Replace(relic, into);
                return;
            }
        }
    }

    /// <summary>
    /// These relics carry only a rarity and have no effect in this stub, unlike the game, where
    /// Blood Vial, for one, heals its owner at the start of each combat.
    /// </summary>
    public class Pantograph() : PlainRelic(RelicRarity.Uncommon);
    public class FakeBloodVial() : PlainRelic(RelicRarity.Event);
    public class BloodVial() : PlainRelic(RelicRarity.Common);
    public class RegalPillow() : PlainRelic(RelicRarity.Common);
}

namespace MegaCrit.Sts2.Core.Models.Potions
{
    public class SharedPotionPool : PotionPoolModel;

    public class RegenPotion : PotionModel
    {
        public override PotionRarity Rarity => PotionRarity.Common;
        public override PotionUsage Usage => PotionUsage.CombatOnly;
        public override TargetType TargetType => TargetType.Self;

        /// <summary>
        /// Using this potion does nothing in this stub, unlike the game's Regen Potion, which gives
        /// its user regeneration.
        /// </summary>
        protected override Task OnUse(PlayerChoiceContext choiceContext, Creature? target) => Task.CompletedTask;
    }

    /// <summary>
    /// With no OnUse override this potion does nothing when used in this stub, unlike the game's
    /// Ghost In A Jar, which makes its user Intangible.
    /// </summary>
    public class GhostInAJar : PotionModel
    {
        public override PotionRarity Rarity => PotionRarity.Rare;
        public override PotionUsage Usage => PotionUsage.CombatOnly;
        public override TargetType TargetType => TargetType.Self;
    }
}

namespace MegaCrit.Sts2.Core.Models.Acts
{
    public class Glory : ActModel;
}

namespace MegaCrit.Sts2.Core.Models.Monsters
{
    /// <summary>A plain monster: attacks the players for 6 every turn.</summary>
    public abstract class PlainMonster : MonsterModel
    {
        public override int MinInitialHp => 30;
        public override int MaxInitialHp => 30;

        /// <summary>
        /// In this stub every monster that derives from PlainMonster has 30 HP and a single move, a
        /// 6-damage attack on the first target that follows itself every turn. The game's monsters
        /// differ in HP and in their move sets.
        /// </summary>
        protected override MoveMachine GenerateMoveStateMachine()
        {
            var attack = new MoveState("ATTACK", Attack, new SingleAttackIntent(6));
            attack.FollowUpState = attack;
            return new MoveMachine([attack], attack);
        }

        private Task Attack(IReadOnlyList<Creature> targets) =>
            targets.Count == 0 ? Task.CompletedTask : DamageCmd.Attack(6).FromMonster(this).Targeting(targets[0]).Execute();
    }

    public class Nibbit : PlainMonster;
    public class LeafSlimeM : PlainMonster;
    public class LeafSlimeS : PlainMonster;
    public class TwigSlimeM : PlainMonster;
    public class TwigSlimeS : PlainMonster;
    public class Seapunk : PlainMonster;
    public class DecimillipedeSegment : PlainMonster;
    public class BygoneEffigy : PlainMonster;
    public class Vantom : PlainMonster;
    public class Wriggler : PlainMonster;
    public class LivingFog : PlainMonster;
    public class DampCultist : PlainMonster;
    public class CorpseSlug : PlainMonster;
    public class Ovicopter : PlainMonster;
    public class SneakyGremlin : PlainMonster;
    public class Inklet : PlainMonster;
    public class SpinyToad : PlainMonster;
    public class Flyconid : PlainMonster;
    public class FossilStalker : PlainMonster;
    public class PhantasmalGardener : PlainMonster;
}

namespace MegaCrit.Sts2.Core.Models
{
    /// <summary>
    /// Built-in monster (declared here: its name is also a namespace under Models.Monsters). Its first move makes
    /// each player choose one of the choosable cards (every registered IChoosable card), whose OnChosen then runs;
    /// after that it attacks.
    /// </summary>
    public class KnowledgeDemon : Monsters.PlainMonster
    {
        protected override MoveMachine GenerateMoveStateMachine()
        {
            var attacks = base.GenerateMoveStateMachine();
            var curse = new MoveState("CURSE_OF_KNOWLEDGE", OfferChoice, new DebuffIntent(true)) { FollowUpState = attacks.CurrentState };
            return new MoveMachine([curse, .. attacks.States.Values], curse);
        }

        private static async Task OfferChoice(IReadOnlyList<Creature> targets)
        {
            foreach (var player in targets.Select(t => t.Player).OfType<Entities.Players.Player>())
            {
                if (player.Creature.CombatState is not { } combat) continue;
                var options = ModelDb.AllCards.Where(c => c is Monsters.KnowledgeDemon.IChoosable)
                    .Select(c => combat.CreateCard(c, player)).ToList();
                if (options.Count == 0) continue;
                var chosen = await CardSelectCmd.FromChooseACardScreen(new ThrowingPlayerChoiceContext(), options, player, canSkip: false);
                foreach (var card in chosen) await ((Monsters.KnowledgeDemon.IChoosable)card).OnChosen();
            }
        }
    }
}

namespace MegaCrit.Sts2.Core.Models.Monsters.KnowledgeDemon
{
    /// <summary>A card that can be offered as one of the Knowledge Demon's choices; OnChosen is its effect when picked.</summary>
    public interface IChoosable
    {
        Task OnChosen();
    }
}
