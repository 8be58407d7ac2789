/*
 * Common skill costing 1 that puts a newly created Curse into the hand, pauses, plays the owner's
 * Cast animation and then draws 3 cards, or 4 when upgraded.
 */
using Godot;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Nodes.CommonUi;
using MegaCrit.Sts2.Core.Nodes.Vfx.Backgrounds;
using Brinovik.BrinovikCode.Cards.Status;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Brinovik.BrinovikCode.Cards.Commom
{
    public sealed class Witch_Association_Invitation : BrinovikCard
    {
        public override string PortraitPath => CardPortrait("WitchAssociationInvitation.png");
        protected override IEnumerable<DynamicVar> CanonicalVars =>
        [
            new CardsVar(3),
        ];
        protected override IEnumerable<IHoverTip> ExtraHoverTips =>
        [
            HoverTipFactory.FromCard<Curse>(),
            HoverTipFactory.FromKeyword(CardKeyword.Exhaust)
        ];
        public Witch_Association_Invitation() : base(1, CardType.Skill, CardRarity.Common, TargetType.Self) { }

        protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
        {
            var card = CombatState.CreateCard<Curse>(Owner);
            var result = await CardPileCmd.AddGeneratedCardToCombat(card, PileType.Hand, Owner);
            // The pause separates the Curse arriving in hand from the cast and the draw that
            // follow.
            await Cmd.Wait(0.5f);
            await CreatureCmd.TriggerAnim(Owner.Creature, "Cast", Owner.Character.CastAnimDelay);
            // The draw count is read from the Cards var, so an upgrade changes it without touching
            // this line.
            await CardPileCmd.Draw(choiceContext, DynamicVars.Cards.BaseValue, Owner);

        }


        protected override void OnUpgrade()
        {
            // The draw count goes from 3 to 3 + 1 = 4.
            DynamicVars.Cards.UpgradeValueBy(1m);
        }
    }
}
