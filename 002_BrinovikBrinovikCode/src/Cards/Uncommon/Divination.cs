/*
 * Adds randomly chosen tarot cards to the owner's hand. Each play runs the cast animation and
 * builds a pool from every card in ModelDb.AllCards that is a TarotCard. It then takes one card
 * per draw from CardFactory.GetDistinctForCombat, using the run's combat card-generation RNG.
 * Unupgraded, it draws once for the targeted ally's player; upgraded, it draws once per player in
 * combat.
 */
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Cards;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.ValueProps;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Factories;
using MegaCrit.Sts2.Core.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Brinovik.BrinovikCode.Extensions;

namespace Brinovik.BrinovikCode.Cards.Uncommon;

public class Divination : BrinovikCard
{
    public Divination() : base(0, CardType.Skill, CardRarity.Uncommon, TargetType.AnyAlly) { }

    public override CardMultiplayerConstraint MultiplayerConstraint => CardMultiplayerConstraint.MultiplayerOnly;

    public override string PortraitPath => CardPortrait("Divination.png");

    protected override IEnumerable<IHoverTip> ExtraHoverTips => new List<IHoverTip>
    {
        HoverTipFactory.FromKeyword(BrinovikKeyword.Tarot)
    };

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // The unupgraded branch reads cardPlay.Target.Player, so a missing target fails here,
        // before the animation. The check also runs on upgraded plays, which never use the target.
        ArgumentNullException.ThrowIfNull(cardPlay.Target, "cardPlay.Target");
        await CreatureCmd.TriggerAnim(Owner.Creature, "Cast", Owner.Character.CastAnimDelay);

        List<CardModel> tarotCards = ModelDb.AllCards.Where(c => c is TarotCard).ToList();
        // With an empty pool the animation has already played, but no card is added.
        if (tarotCards.Count == 0) return;

        // OnUpgrade is empty, so this branch is the whole effect of upgrading. With three players,
        // three draws are made: each passes its own player to the factory, but every result goes
        // to the owner's hand.
        if (IsUpgraded)
        {
            foreach (Player player in CombatState.Players)
            {
                CardModel? card = CardFactory.GetDistinctForCombat(player, tarotCards, 1, Owner.RunState.Rng.CombatCardGeneration).FirstOrDefault();
                if (card != null)
                {
                    await CardPileCmd.AddGeneratedCardToCombat(card, PileType.Hand, Owner, CardPilePosition.Top);
                }
            }
        }
        else
        {
            CardModel? card = CardFactory.GetDistinctForCombat(cardPlay.Target.Player, tarotCards, 1, Owner.RunState.Rng.CombatCardGeneration).FirstOrDefault();
            if (card != null)
            {
                await CardPileCmd.AddGeneratedCardToCombat(card, PileType.Hand, Owner, CardPilePosition.Top);
            }
        }
    }

    protected override void OnUpgrade() { }
}
