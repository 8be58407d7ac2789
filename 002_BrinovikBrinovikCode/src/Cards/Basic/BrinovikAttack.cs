/*
 * Basic attack costing 1 and tagged as a Strike, dealing 6 damage to one chosen enemy, or 9 when
 * upgraded. The hit is bracketed by the shared BrinovikAnimHelper attack animation and a switch
 * back to idle.
 */
using Godot;
using MegaCrit.Sts2.Core.Animation;
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using BaseLib.Utils;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.ValueProps;
using System.Collections.Generic;
using System;

namespace Brinovik.BrinovikCode.Cards.Basic
{
	public class BrinovikAttack : BrinovikCard
	{
		public BrinovikAttack() : base(1, CardType.Attack, CardRarity.Basic, TargetType.AnyEnemy) { }
        protected override HashSet<CardTag> CanonicalTags => [CardTag.Strike];
		public override string PortraitPath => CardPortrait("BrinovikAttack.png");
        protected override IEnumerable<DynamicVar> CanonicalVars => new DynamicVar[]
        {
            new DamageVar(6, DamageProps.card),
        };

        protected override async System.Threading.Tasks.Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
        {
            // If the owner or its creature is null, only the animation is skipped; the damage
            // below still runs.
            if (Owner?.Creature != null) await BrinovikAnimHelper.PlayAttackAsync(Owner.Creature);
            await DamageCmd.Attack(this.DynamicVars.Damage.BaseValue).FromCard(this).Targeting(cardPlay.Target).Execute(choiceContext);
			// Idle is restored only after the awaited attack has fully resolved, so the pose holds
			// through the hit.
			BrinovikAnimHelper.SwitchToIdle();
        }

        protected override void OnUpgrade()
        {
            // Base damage goes from 6 to 6 + 3 = 9.
            DynamicVars.Damage.UpgradeValueBy(3);
        }
    }
}
