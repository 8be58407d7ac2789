/*
 * A Power card costing 1. After the cast animation, it applies one stack of Fox_Fire_Candle_Power
 * to the owner, with this card recorded as the source.
 */
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Cards;
using MegaCrit.Sts2.Core.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;
using Brinovik.BrinovikCode.Extensions;
using Brinovik.BrinovikCode.Cards.Token;
using Brinovik.BrinovikCode.Powers;
using MegaCrit.Sts2.Core.HoverTips;

namespace Brinovik.BrinovikCode.Cards.Uncommon;

public class Fox_Fire_Candle : BrinovikCard
{
    public Fox_Fire_Candle() : base(1, CardType.Power, CardRarity.Uncommon, TargetType.Self) { }

    public override string PortraitPath => CardPortrait("FoxFireCandle.png");

    protected override IEnumerable<IHoverTip> ExtraHoverTips => new List<IHoverTip>
    {
        HoverTipFactory.FromCard<Fox_Fire>(false)
    };

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        await CreatureCmd.TriggerAnim(Owner.Creature, "Cast", Owner.Character.CastAnimDelay);
        // The 1m is the amount applied. The owner's creature is both the target and the applier.
        await PowerCmd.Apply<Fox_Fire_Candle_Power>(choiceContext, Owner.Creature, 1m, Owner.Creature, this, false);
    }

    protected override void OnUpgrade()
    {
        // Upgrading keeps the cost and effect unchanged and only adds Innate.
        AddKeyword(CardKeyword.Innate);
    }
}
