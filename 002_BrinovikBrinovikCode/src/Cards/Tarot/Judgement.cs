/*
 * A tarot card that stuns the chosen enemy and then removes itself from combat.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.ValueProps;
using Brinovik.BrinovikCode.Extensions;

namespace Brinovik.BrinovikCode.Cards.Tarot;

public class Judgement : TarotCard
{
    public Judgement()
        : base(0, CardType.Skill, CardRarity.Tarot, TargetType.AnyEnemy)
    {
    }

    public override string PortraitPath => CardPortrait("Judgement.png");
    public override int MaxUpgradeLevel => 0;

    public override IEnumerable<CardKeyword> CanonicalKeywords => new List<CardKeyword>
    {
        BrinovikKeyword.VirtualImage
    };

    /// <summary>
    /// It needs no dynamic values, because the stun takes no amount.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars => [];

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // The card targets any enemy, so a missing target is rejected before the stun is
        // attempted.
        ArgumentNullException.ThrowIfNull(cardPlay.Target, "cardPlay.Target");

        await CreatureCmd.Stun(cardPlay.Target);
        await CardPileCmd.RemoveFromCombat(this);
    }
}
