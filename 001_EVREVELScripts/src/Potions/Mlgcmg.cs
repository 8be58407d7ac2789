/*
 * Gives a different effect depending on whether the chosen creature is a player or a monster. A
 * player target receives 10 Mlyq, has one Mlcsyq1 added to the bottom of their hand, and then has
 * that card found in the hand and auto-played. A monster target receives 20 Mlmd. A creature that
 * is neither gets nothing.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Debug.Logger;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Potions;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.MonsterMoves;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Powers;
using EVREVEL.Scripts.Pools;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.Monsters;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Cards;
using System.Threading.Tasks;
using STS2RitsuLib.Combat.CardTargeting;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using STS2RitsuLib.Content;
using Godot;
using System.Collections.Generic;

namespace EVREVEL.Scripts.Potions
{
    /// <summary>
    /// 玩家：获得10层魔零快魔零去；生成并自动打出1张MLC快让我去
    /// 敌人：获得20层标记
    /// </summary>
    [RegisterPotion(typeof(EvrevelPotionPool))]
    public class Mlgcmg : ModPotionTemplate
    {
        /// <summary>
        /// 稀有度
        /// </summary>
        public override MegaCrit.Sts2.Core.Entities.Potions.PotionRarity Rarity => MegaCrit.Sts2.Core.Entities.Potions.PotionRarity.Token;

        /// <summary>
        /// 战斗中可用
        /// </summary>
        public override MegaCrit.Sts2.Core.Entities.Potions.PotionUsage Usage => MegaCrit.Sts2.Core.Entities.Potions.PotionUsage.CombatOnly;

        /// <summary>
        /// 目标类型
        /// </summary>
        public override TargetType TargetType => CustomTargetType.Anyone;

        /// <summary>
        /// 贴图资源路径
        /// </summary>
        public override PotionAssetProfile AssetProfile => new(
            imagePath: "res://EVREVEL/ui/potions/mlgcmg.png",
            outlinePath: "res://EVREVEL/ui/potions/mlgcmg.png"
        );

        /// <summary>
        /// 变量表
        /// </summary>
        protected override IEnumerable<DynamicVar> CanonicalVars => [];

        /// <summary>
        /// 使用效果
        /// 玩家：魔零快魔零去10层
        /// 敌人：标记20层
        /// </summary>
        protected override async Task OnUse(PlayerChoiceContext choiceContext, Creature? target)
        {
            if (target == null)
            {
                return;
            }

            if (target.IsPlayer)
            {
                var targetPlayer = target.Player;
                // A creature flagged as a player but without a Player object gets nothing, not
                // even the power.
                if (targetPlayer == null)
                {
                    return;
                }

                // Mlyq is applied before the card is created, so it is already on the player when
                // the card auto-plays.
                await PowerCmd.Apply<Mlyq>(choiceContext, target, 10, Owner.Creature, null);

                // The result of this call is not kept, so the new card is found afterwards by
                // scanning the hand.
                await CardPileCmd.AddToCombatAndPreview<Mlcsyq1>(
                    new[] { target },
                    PileType.Hand,
                    1,
                    targetPlayer,
                    CardPilePosition.Bottom
                );

                var handCards = PileType.Hand.GetPile(targetPlayer).Cards;
                Mlcsyq1? addedCard = null;
                // Takes the first Mlcsyq1 in hand order. If the hand already held one, that
                // earlier copy is the one played.
                foreach (var card in handCards)
                {
                    if (card is Mlcsyq1 mlcsyq1)
                    {
                        addedCard = mlcsyq1;
                        break;
                    }
                }

                // If no Mlcsyq1 is in hand, nothing is auto-played and only the power remains.
                if (addedCard != null)
                {
                    // Played with a null target and the default autoplay type, under the potion's
                    // own choice context.
                    await CardCmd.AutoPlay(choiceContext, addedCard, null, AutoPlayType.Default, false, false);
                }
            }
            else if (target.IsMonster)
            {
                // Only this branch uses Mlmd, with the user's creature as the source of its 20
                // stacks.
                await PowerCmd.Apply<Mlmd>(choiceContext, target, 20, Owner.Creature, null);
            }
        }
    }
}
