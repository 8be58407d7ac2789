/*
 * Common attack costing 1 with the Automatic keyword. When played, it shuffles a Curse card into
 * the draw pile and previews it, pauses, plays the magic attack animation, deals 3 damage (5
 * upgraded) and applies 1 Curse_Power to the target. While it sits in the exhaust pile, it
 * autoplays itself before the owner's hand draw, with no chosen target.
 */
using BaseLib.Extensions;
using BaseLib.Utils;
using Godot;
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Nodes.CommonUi;
using MegaCrit.Sts2.Core.Nodes.Vfx.Backgrounds;
using MegaCrit.Sts2.Core.ValueProps;
using Brinovik.BrinovikCode.Cards.Status;
using Brinovik.BrinovikCode.Extensions;
using Brinovik.BrinovikCode.Powers;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using static System.Formats.Asn1.AsnWriter;

namespace Brinovik.BrinovikCode.Cards.Commom
{
    public class Tachikawa_Witch : BrinovikCard
    {
        public Tachikawa_Witch() : base(1, CardType.Attack, CardRarity.Common, TargetType.AnyEnemy){ }

        public override string PortraitPath => CardPortrait("TachikawaWitch.png");
        protected override IEnumerable<DynamicVar> CanonicalVars =>
        [
            new DamageVar(3m, DamageProps.card),
            new CardsVar(1),
            new PowerVar<Curse_Power>(1m),
        ];

        protected override IEnumerable<IHoverTip> ExtraHoverTips =>
        [
            HoverTipFactory.FromCard<Curse>(),
            HoverTipFactory.FromKeyword(CardKeyword.Exhaust)
        ];
        public override IEnumerable<CardKeyword> CanonicalKeywords => [BrinovikKeyword.Automatic];
        protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
        {
            var card = CombatState.CreateCard<Curse>(Owner);
            var result = await CardPileCmd.AddGeneratedCardToCombat(card, PileType.Draw, Owner);
            CardCmd.PreviewCardPileAdd(result, 1.2f, CardPreviewStyle.HorizontalLayout);
            // The half-second pause keeps the Curse preview visible before the attack animation
            // starts.
            await Cmd.Wait(0.5f);
            await BrinovikAnimHelper.PlayMagicAttackAsync(Owner.Creature);
            await DamageCmd.Attack(DynamicVars.Damage.BaseValue).FromCard(this).Targeting(cardPlay.Target).Execute(choiceContext);
            BrinovikAnimHelper.SwitchToIdle();
            // The Curse_Power amount is 1 and OnUpgrade never changes it; only the damage goes up.
            await PowerCmd.Apply<Curse_Power>(choiceContext, cardPlay.Target, DynamicVars["Curse_Power"].BaseValue, Owner.Creature, this);
        }
        /// <summary>
        /// This hook is called for any player's hand draw, so the check inside limits it to this
        /// card's owner.
        /// </summary>
        public override async Task BeforeHandDraw(MegaCrit.Sts2.Core.Entities.Players.Player player, PlayerChoiceContext choiceContext, ICombatState combatState)
        {
                // If the card is in no pile, Pile is null and the comparison is false, so nothing
                // is played.
                if (Pile?.Type == PileType.Exhaust && player == Owner)
                {
                        ///之前执行
                        await CardCmd.AutoPlay(choiceContext, this, null, AutoPlayType.Default);
                }
        }


        protected override void OnUpgrade()
        {
            // Damage goes from 3 to 3 + 2 = 5.
            DynamicVars.Damage.UpgradeValueBy(2m);
        }
    }
}
