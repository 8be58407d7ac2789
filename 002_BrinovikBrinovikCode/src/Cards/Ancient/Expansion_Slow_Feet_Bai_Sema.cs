/*
 * Ancient power card costing 1 that, when played, runs the owner's Cast animation and then gives
 * the owner SlowFeetBaiSema_Power. The stack amount comes from the PoisonPerTurn var, which is 1
 * and is never raised. Upgrading changes no number and only makes the card Innate.
 */
using BaseLib.Abstracts;
using BaseLib.Extensions;
using BaseLib.Utils;
using Godot;
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using MegaCrit.Sts2.Core.Assets;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.ValueProps;
using Brinovik.BrinovikCode.Cards.Token;
using Brinovik.BrinovikCode.Powers;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Entities.Powers;
using Brinovik.BrinovikCode.Extensions;

namespace Brinovik.BrinovikCode.Cards.Ancient
{
    public class Expansion_Slow_Feet_Bai_Sema : BrinovikCard
    {
        public Expansion_Slow_Feet_Bai_Sema() : base(1, CardType.Power, CardRarity.Ancient, TargetType.Self) { }
        /// <summary>
        /// These tooltips only describe other powers on hover; OnPlay applies none of them
        /// directly.
        /// </summary>
        protected override IEnumerable<IHoverTip> ExtraHoverTips =>
        [
            HoverTipFactory.FromPower<VulnerablePower>(),
            HoverTipFactory.FromPower<WeakPower>(),
            HoverTipFactory.FromPower<PoisonPower>(),
            HoverTipFactory.FromPower<DoomPower>(),
            HoverTipFactory.FromPower<Curse_Power>(),
        ];
        protected override IEnumerable<DynamicVar> CanonicalVars => new DynamicVar[]
        {
            new DynamicVar("PoisonPerTurn", 1m),
        };
        public override string PortraitPath => CardPortrait("ExpansionSlowFeetBaiSema.png");
        protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
        {
            await CreatureCmd.TriggerAnim(Owner.Creature, "Cast", Owner.Character.CastAnimDelay);
            // The animation is awaited first, so the cast plays before the power lands. The owner
            // is both target and source, and the card itself is passed as the cause.
            await PowerCmd.Apply<SlowFeetBaiSema_Power>(choiceContext, Owner.Creature, DynamicVars["PoisonPerTurn"].BaseValue, Owner.Creature, this);

        }
        protected override void OnUpgrade()
        {
            // Upgrading adds a keyword instead of changing the PoisonPerTurn amount.
            AddKeyword(CardKeyword.Innate);
        }

    }
}
