/*
 * A zero-cost uncommon Defend skill that gives ten block when played and pays out energy while it
 * is held. Its BeforeHandDraw hook grants the owner one energy whenever the card is in that
 * player's hand as the hook runs. Upgrading adds Retain, so the card can stay in hand across turns
 * and collect that energy again.
 */
using BaseLib.Abstracts;
using BaseLib.Utils;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Hooks;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Cards;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.CommonUi;
using MegaCrit.Sts2.Core.ValueProps;
using Brinovik.BrinovikCode.Cards.Status;
using CommonActions = BaseLib.Utils.CommonActions;

namespace Brinovik.BrinovikCode.Cards.Uncommon;

public class Remnants_Of_Butterfly_Dream() : BrinovikCard(0, CardType.Skill, CardRarity.Uncommon, TargetType.Self)
{
    public override bool GainsBlock => true;
    protected override HashSet<CardTag> CanonicalTags => [CardTag.Defend];
    public override string PortraitPath => CardPortrait("RemnantsOfButterflyDream.png");

    protected override IEnumerable<IHoverTip> ExtraHoverTips =>
    [
        EnergyHoverTip
    ];

    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new BlockVar(10m, ValueProp.Move)
    ];

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        await CommonActions.CardBlock(this, cardPlay);
    }
    public override async Task BeforeHandDraw(Player player, PlayerChoiceContext choiceContext, ICombatState combatState)
    {
        // Returns early for other players' draws and for a card that belongs to no pile, so only
        // the owner's draw pays out.
        if (player != Owner || Pile == null) return;

        if (Pile.Type == PileType.Hand)
        {
            // The energy is a fixed 1 rather than a dynamic variable, so upgrades never raise it.
            await PlayerCmd.GainEnergy(1, Owner);
        }
    }

    protected override void OnUpgrade()
    {
        AddKeyword(CardKeyword.Retain);
    }
}
