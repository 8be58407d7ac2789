/*
 * Defines a curse card with cost -1 and event rarity whose choice effect gives the owner a random
 * combat potion and then checks the owner's Mlgcjz power. With no Mlgcjz stacks, one Mlcsyq2 card
 * is added to hand, and owning the Mlbxzj relic makes that new copy cost 0 for the turn. With at
 * least one stack, one stack is removed instead and no card is added. The hand size is recorded
 * before the card is added so the new copy can be found by its position.
 */
using System.Collections.Generic;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Relics;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Factories;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Characters;
using MegaCrit.Sts2.Core.Models.Monsters.KnowledgeDemon;
using MegaCrit.Sts2.Core.TestSupport;
using MegaCrit.Sts2.Core.ValueProps;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Cards
{
    [RegisterCard(typeof(EvrevelCardPool))]
    public class Mlwb07 : ModCardTemplate, IChoosable
    {
        public override CardAssetProfile AssetProfile => new(
            "res://EVREVEL/ui/cards/mlwb07.png",
            null,
            "res://EVREVEL/ui/kakuang/cscfk.png",
            "res://EVREVEL/ui/kakuang/cscfkhf.png",
            null,
            null,
            null,
            "res://EVREVEL/ui/kakuang/cscfkhf.png"
        );

        public override int MaxUpgradeLevel => 0;
        public override bool CanBeGeneratedInCombat => false;

        protected override IEnumerable<DynamicVar> CanonicalVars => [];

        public Mlwb07() : base(-1, CardType.Curse, CardRarity.Event, TargetType.Self, false) { }

        public async Task OnChosen()
        {
            await CreatureCmd.TriggerAnim(Owner.Creature, "csdebuff", Owner.Character.CastAnimDelay);
            // OnChosen receives no choice context, so this throwing context is created only to
            // pass to the power application in the else branch.
            var choiceContext = new ThrowingPlayerChoiceContext();

            // 获得一个随机药水
            var randomPotion = PotionFactory.CreateRandomPotionInCombat(Owner, Owner.RunState.Rng.CombatPotionGeneration);
            // Generation uses the run's combat potion RNG. A null result skips only the procure
            // step; the Mlgcjz check still runs.
            if (randomPotion != null)
            {
                await PotionCmd.TryToProcure(randomPotion.ToMutable(), Owner);
            }

            // 检查是否拥有遗物 Mlbxzj
            var relicMlbxzj = Owner.GetRelic<Mlbxzj>();
            bool hasRelicMlbxzj = relicMlbxzj != null;
            // This snapshot is taken after the potion step and before any card is added. The cost
            // reduction treats every card past this index as new; for example, with 5 cards
            // before, only cards from index 5 on are checked.
            int handCountBefore = PileType.Hand.GetPile(Owner).Cards.Count;

            int mlgcjzAmount = Owner.Creature.GetPowerAmount<Mlgcjz>();
            // Any amount of 1 or more counts. An amount of 0, or no power at all, leads to the
            // branch that adds the card.
            bool hasMlgcjz = mlgcjzAmount >= 1;

            if (!hasMlgcjz)
            {
                // 生成厌倦到手牌
                await CardPileCmd.AddToCombatAndPreview<Mlcsyq2>(
                    [Owner.Creature], PileType.Hand, 1, Owner);

                // 如果有遗物 Mlbxzj，将新生成的厌倦减费为0（仅本回合）
                if (hasRelicMlbxzj)
                {
                    var handCards = PileType.Hand.GetPile(Owner).Cards;
                    var newCards = handCards.Skip(handCountBefore).ToList();
                    foreach (var card in newCards)
                    {
                        // The type check limits the zero-cost change to Mlcsyq2 copies, even if
                        // some other card sits past the snapshot index.
                        if (card is Mlcsyq2 mlcsyq)
                        {
                            // 精确修改该实例的费用为0（本回合）
                            mlcsyq.EnergyCost.SetThisTurnOrUntilPlayed(0);
                        }
                    }
                }
            }
            else
            {
                // 减少1层 Mlgcjz
                await PowerCmd.Apply<Mlgcjz>(
                    choiceContext,
                    Owner.Creature,
                    -1,
                    Owner.Creature,
                    null);
            }
        }
    }
}
