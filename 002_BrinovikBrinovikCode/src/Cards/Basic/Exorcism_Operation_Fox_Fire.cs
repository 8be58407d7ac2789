/*
 * Basic attack costing 1 that hits one enemy for 10 damage, or 12 when upgraded, with a fire
 * effect just before the hit. It then adds a newly created Fox_Fire token to the hand, upgraded if
 * this card is upgraded. The steps run in order: magic attack animation, damage with the effect
 * hook, idle, and then the token. Through ITranscendenceCard the card names Fox_Fire_Swirl as the
 * card it turns into.
 */
using BaseLib.Abstracts;
using BaseLib.Extensions;
using Godot;
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using MegaCrit.Sts2.Core.Assets;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Nodes.CommonUi;
using MegaCrit.Sts2.Core.ValueProps;
using Brinovik.BrinovikCode.Cards.Ancient;
using Brinovik.BrinovikCode.Cards.Token;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Nodes.Vfx.Backgrounds;

namespace Brinovik.BrinovikCode.Cards.Basic
{
    public class Exorcism_Operation_Fox_Fire : BrinovikCard, ITranscendenceCard
    {
        public Exorcism_Operation_Fox_Fire() : base(1, CardType.Attack, CardRarity.Basic, TargetType.AnyEnemy) { }
        public override string PortraitPath => CardPortrait("ExorcismOperationFoxFire.png");
        protected override IEnumerable<DynamicVar> CanonicalVars =>
        [
            new DamageVar(10m, DamageProps.card)
        ];

        protected override IEnumerable<IHoverTip> ExtraHoverTips =>
       [
        HoverTipFactory.FromCard<Fox_Fire>()
       ];

       
        protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
        {
            await BrinovikAnimHelper.PlayMagicAttackAsync(Owner.Creature);
            await DamageCmd.Attack(DynamicVars.Damage.BaseValue).FromCard(this)
            .Targeting(cardPlay.Target)
                .BeforeDamage(() =>
                {
                        // The hook runs before the damage is dealt, so the fire appears on the
                        // target at the moment of the hit.
                        var vfxNode = NGroundFireVfx.Create(cardPlay.Target);
                       
                        // When no node is created, both the sound and the effect are skipped
                        // together.
                        if (vfxNode != null)
                        {
                                SfxCmd.Play("event:/sfx/characters/attack_fire", 1f);
                                vfxNode.Scale = Vector2.One * 0.8f;
                                // When there is no combat room instance, the null-conditional call
                                // skips adding the node and the effect is not shown.
                                var combatRoom = NCombatRoom.Instance;
                                combatRoom?.CombatVfxContainer.AddChildSafely(vfxNode);
                        }
                        // Nothing in the hook is awaited, so a completed task is returned.
                        return Task.CompletedTask;
                }).Execute(choiceContext);
            BrinovikAnimHelper.SwitchToIdle();
            var card = CombatState.CreateCard<Fox_Fire>(Owner);
            // The token is created unupgraded, so it is upgraded here to match an upgraded card.
            // For example, an upgraded card deals 12 damage and hands over an upgraded Fox_Fire.
            if (IsUpgraded) CardCmd.Upgrade([card], CardPreviewStyle.HorizontalLayout);

            await CardPileCmd.AddGeneratedCardToCombat(card, PileType.Hand, Owner);
        }

        protected override void OnUpgrade()
        {
            DynamicVars.Damage.UpgradeValueBy(2m);
        }

        public CardModel GetTranscendenceTransformedCard()
        {
            // This returns the shared model from ModelDb, not a card instance created for this
            // combat.
            return ModelDb.Card<Fox_Fire_Swirl>();
        }
    }
}
