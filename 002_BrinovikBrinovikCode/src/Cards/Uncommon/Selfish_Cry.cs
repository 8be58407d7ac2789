/*
 * A one-cost uncommon skill aimed at one enemy. It puts a Curse card on the bottom of the owner's
 * draw pile and then applies Curse_Power stacks to the target. The stack count starts at two and
 * upgrading adds one.
 */
using BaseLib.Abstracts;
using BaseLib.Utils;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Localization.StringLiterals;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Cards;
using Brinovik.BrinovikCode.Cards.Status;
using Brinovik.BrinovikCode.Powers;

namespace Brinovik.BrinovikCode.Cards.Uncommon;

public class Selfish_Cry() : BrinovikCard(1, CardType.Skill, CardRarity.Uncommon, TargetType.AnyEnemy)
{
    public override string PortraitPath => CardPortrait("SelfishCry.png");
    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new PowerVar<Curse_Power>(2)
    ];

    protected override IEnumerable<IHoverTip> ExtraHoverTips =>
    [
        HoverTipFactory.FromPower<Curse_Power>(),
        HoverTipFactory.FromCard<Curse>()
    ];

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // The card targets AnyEnemy, so a play without a target throws here before any curse card
        // is created.
        ArgumentNullException.ThrowIfNull(cardPlay.Target, "cardPlay.Target");

        // Create and add the Curse of Fate status to the draw pile

        var curse = CombatState.CreateCard<Curse>(Owner);

        // Bottom placement delays the generated curse until the rest of the current draw pile has
        // been drawn.
        var result = await CardPileCmd.AddGeneratedCardToCombat(curse, PileType.Draw, Owner, CardPilePosition.Bottom);
        CardCmd.PreviewCardPileAdd(result);

        // Apply Curse_Power to the target
        int layers = DynamicVars["Curse_Power"].IntValue;
        // The stacks come from the PowerVar declared above, read by its key. The base value of 2
        // applies two stacks, and an upgraded copy applies three.
        await PowerCmd.Apply<Curse_Power>(choiceContext, cardPlay.Target, layers, Owner.Creature, this);
    }

    protected override void OnUpgrade()
    {
        DynamicVars["Curse_Power"].UpgradeValueBy(1m);
    }
}
