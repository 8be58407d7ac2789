/*
 * A relic that counts the owner's exhausted Attack cards and shows the count on its icon. Each
 * fifth such exhaust picks a random Attack from the exhaust pile and moves it to the draw pile.
 * The count is a saved property, so progress carries between saves.
 */
using Brinovik.BrinovikCode.Charaters;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Relics;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Models;
using BaseLib.Utils;
using MegaCrit.Sts2.Core.Saves.Runs;
namespace Brinovik.BrinovikCode.Relic;

[Pool(typeof(BrinovikRelicPool))]
public class Combat_Gloves : BrinovikRelics
{
    public override RelicRarity Rarity => RelicRarity.Rare;

    public override string PackedIconPath => "res://Brinovik/Images/Relics/CombatGloves.png";
    protected override string PackedIconOutlinePath => "res://Brinovik/Images/Relics/CombatGloves.png";
    protected override string BigIconPath => "res://Brinovik/Images/Relics/CombatGloves.png";

    public override bool ShowCounter => true;
    public override int DisplayAmount => AttackExhaustCounter;

    [SavedProperty] public int AttackExhaustCounter { get; set; } = 0;

    public override async Task AfterCardExhausted(
        PlayerChoiceContext choiceContext,
        CardModel card,
        bool fromAutoPlay)
    {
        // Cards owned by other players never advance this relic's count.
        if (card.Owner != Owner) return;

        if (card.Type != CardType.Attack) return;
        AttackExhaustCounter += 1;
        // Reaching 5 triggers a recovery; the exhausted card itself is already in the exhaust pile
        // and can be the one picked.
        if (AttackExhaustCounter >= 5)
        {
            var exhaustPile = PileType.Exhaust.GetPile(Owner);
            var attackCards = exhaustPile.Cards
                .Where(c => c.Type == CardType.Attack)
                .ToList();

            // If no Attack is left in the exhaust pile, nothing is recovered and the relic does
            // not flash.
            if (attackCards.Count > 0)
            {
                // Pick a random attack from exhaust
                var rng = Owner.RunState.Rng.CombatCardSelection;
                var cardToRecover = rng.NextItem(attackCards);
                if (cardToRecover != null)
                {
                    await CardPileCmd.Add(cardToRecover, PileType.Draw);
                    Flash();
                }
            }

            // Five is subtracted whether or not a card came back, so a count of 5 returns to 0 and
            // the next cycle starts over.
            AttackExhaustCounter -= 5;
            InvokeDisplayAmountChanged();
        }
        else
        {
            // The display is refreshed on every counted Attack so the counter on the icon stays
            // current.
            InvokeDisplayAmountChanged();
        }
    }
}
