/*
 * Transforms every Estrus card in the owner's draw pile, hand and discard into Tingle, and
 * upgrades each new Tingle when this card is upgraded. It carries the Automatic keyword. Its
 * BeforeHandDraw hook auto-plays it before the owner's hand draw whenever it sits in the exhaust
 * pile, so once exhausted it repeats the transform each turn.
 */
using BaseLib.Abstracts;
using BaseLib.Utils;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Nodes.CommonUi;
using Brinovik.BrinovikCode.Cards.Status;
using Brinovik.BrinovikCode.Cards.Token;
using Brinovik.BrinovikCode.Extensions;

using MegaCrit.Sts2.Core.Models;

namespace Brinovik.BrinovikCode.Cards.Rare;

public class Lewd_Pattern : BrinovikCard
{
    public Lewd_Pattern() : base(1, CardType.Skill, CardRarity.Rare, TargetType.Self) { }

    public override string PortraitPath => CardPortrait("LewdPattern.png");

    protected override IEnumerable<IHoverTip> ExtraHoverTips => [
        HoverTipFactory.FromCard<Cards.Status.Estrus>(),
        HoverTipFactory.FromCard<Tingle>(),
    ];

    public override IEnumerable<CardKeyword> CanonicalKeywords => [BrinovikKeyword.Automatic];

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay) {
        var estrusInDraw = PileType.Draw.GetPile(Owner).Cards.Where(c => c is Cards.Status.Estrus).ToList();
        var estrusInHand = PileType.Hand.GetPile(Owner).Cards.Where(c => c is Cards.Status.Estrus).ToList();
        var estrusInDiscard = PileType.Discard.GetPile(Owner).Cards.Where(c => c is Cards.Status.Estrus).ToList();
        // The targets are gathered into a list before any transform so that iterating is not
        // disturbed. Estrus cards in the exhaust pile are not included.
        var estruses = estrusInDraw.Concat(estrusInHand).Concat(estrusInDiscard).ToList();

        foreach (var estrus in estruses) {
            var result = await CardCmd.TransformTo<Tingle>(estrus, CardPreviewStyle.MessyLayout);
            // A transform can return no value, and in that case there is no new card to upgrade,
            // so it is skipped.
            if (IsUpgraded && result.HasValue) {
                CardCmd.Upgrade(result.Value.cardAdded, CardPreviewStyle.MessyLayout);
            }
        }
    }

    public override async Task BeforeHandDraw(MegaCrit.Sts2.Core.Entities.Players.Player player, PlayerChoiceContext choiceContext, MegaCrit.Sts2.Core.Combat.ICombatState combatState) {
        // The owner check means another player's hand draw does not trigger this card.
        if (Pile?.Type == PileType.Exhaust && player == Owner) {
            await CardCmd.AutoPlay(choiceContext, this);
        }
    }

    /// <summary>
    /// Upgrading has no direct effect here; OnPlay reads IsUpgraded instead.
    /// </summary>
    protected override void OnUpgrade() { }
}
