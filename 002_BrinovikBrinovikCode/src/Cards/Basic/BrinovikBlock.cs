/*
 * Basic skill costing 1 and tagged as a Defend, giving the owner 5 block, or 8 when upgraded.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Animation;
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using BaseLib.Utils;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.ValueProps;

namespace Brinovik.BrinovikCode.Cards.Basic
{
	public class BrinovikBlock : BrinovikCard
	{
		public BrinovikBlock() : base(1, CardType.Skill, CardRarity.Basic, TargetType.Self){}
        protected override HashSet<CardTag> CanonicalTags => [CardTag.Defend];
		public override string PortraitPath => CardPortrait("BrinovikBlock.png");
        protected override IEnumerable<DynamicVar> CanonicalVars => new DynamicVar[]
        {
            new BlockVar(5, DamageProps.card),
        };

		protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
		{
			// No amount is passed here; only the card and the play go to the shared helper, so the
			// BlockVar declared above is the one value that OnUpgrade changes.
			await CommonActions.CardBlock(this, cardPlay);
		}

		protected override void OnUpgrade()
		{
			DynamicVars.Block.UpgradeValueBy(3);
		}
	}
}
