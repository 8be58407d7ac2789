/*
 * An X-cost uncommon skill that shuffles one Tingle card per point of X into random positions of
 * the draw pile. The cast animation plays first. Then the X value resolved for this play sets how
 * many Tingles are created. Upgrading changes none of this card's own values and instead makes
 * OnPlay upgrade every created Tingle before it is added. The generated cards are then previewed
 * as a pile addition.
 */
using BaseLib.Abstracts;
using BaseLib.Utils;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Hooks;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Cards;
using MegaCrit.Sts2.Core.Nodes.CommonUi;
using Brinovik.BrinovikCode.Cards.Token;


namespace Brinovik.BrinovikCode.Cards.Uncommon;

public class Play_With_Toys() : BrinovikCard(0, CardType.Skill, CardRarity.Uncommon, TargetType.Self)
{
    public override string PortraitPath => CardPortrait("PlayWithToys.png");

    /// <summary>
    /// Marks the card as X-cost, and OnPlay reads the paid amount through ResolveEnergyXValue.
    /// </summary>
    protected override bool HasEnergyCostX => true;

    /// <summary>
    /// SummonVar only feeds the Draw hover tip below. OnPlay takes its count from X, not from this
    /// variable.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new SummonVar(1m)
    ];

    protected override IEnumerable<IHoverTip> ExtraHoverTips =>
    [
        HoverTipFactory.Static(StaticHoverTip.Draw, DynamicVars.Summon),
        HoverTipFactory.FromCard<Tingle>()
    ];

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // Play cast animation
        await CreatureCmd.TriggerAnim(Owner.Creature, "Cast", Owner.Character.CastAnimDelay);

        int xValue = ResolveEnergyXValue();
        // With X of zero nothing is created, though the animation has already played.
        if (xValue <= 0) return;

        // Create X copies of Tingle cards and shuffle them into the draw pile
        var tingles = Enumerable.Range(0, xValue)
            .Select(_ => CombatState.CreateCard<Tingle>(Owner))
            .ToList();

        // If upgraded, upgrade all the summoned Tingle cards
        if (IsUpgraded)
        {
            // The upgrade happens before the cards enter combat, so they arrive in the pile
            // already upgraded. With X = 3 on an upgraded copy, three upgraded Tingles are
            // shuffled in.
            foreach (var tingle in tingles)
            {
                CardCmd.Upgrade(tingle);
            }
        }

        // Add to draw pile with preview
        var result = await CardPileCmd.AddGeneratedCardsToCombat(
            tingles, PileType.Draw, Owner,
            CardPilePosition.Random);

        CardCmd.PreviewCardPileAdd(result);
    }

    /// <summary>
    /// Left empty on purpose, because the upgrade effect is checked through IsUpgraded during play.
    /// </summary>
    protected override void OnUpgrade()
    {
        // Summoned Tingle cards are upgraded directly in OnPlay()
    }
}
