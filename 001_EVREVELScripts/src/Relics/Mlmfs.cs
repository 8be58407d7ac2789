/*
 * Relic that counts the owner's played cards carrying the Mltx keyword and, on every fifth one,
 * gains 7 mana. BeforeCardPlayed filters the card and calls NotifyCardPlayed, which raises the
 * saved count and, on each multiple of 5, starts DoActivateVisualsAndGainMana without awaiting it.
 * While that runs, IsActivating makes the counter show 5 and the status Active. Otherwise the
 * counter shows the count modulo 5, and the status is Active when the next Mltx card would
 * trigger.
 */
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Relics;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Saves.Runs;
using EVREVEL.Scripts.Timeline;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using System.Linq;
using System.Threading.Tasks;

namespace EVREVEL.Scripts.Relics
{
    /// <summary>
    /// 漫无边际的思索
    /// </summary>
    [RegisterRelic(typeof(EvrevelRelicPool))]
    [RequireEpoch(typeof(EVREVELCardEpoch))]
    public class Mlmfs : ModRelicTemplate
    {
        private const int CardsThreshold = 5;
        private const int ManaGain = 7;

        private bool _isActivating = false;

        /// <summary>
        /// Saved running total that is only ever raised; only its remainder modulo 5 is shown.
        /// </summary>
        [SavedProperty]
        public int EVREVEL_CardsPlayed { get; set; }

        public override RelicRarity Rarity => RelicRarity.Uncommon;

        public override RelicAssetProfile AssetProfile => new(
            IconPath: "res://EVREVEL/ui/relics/mlmfs.png",
            IconOutlinePath: "res://EVREVEL/ui/relics/mlmfs.png",
            BigIconPath: "res://EVREVEL/ui/relics/mlmfs.png"
        );

        public override bool ShowCounter => true;

        public override int DisplayAmount
        {
            get
            {
                // During activation the counter shows the full 5 instead of the remainder 0.
                if (_isActivating)
                {
                    return CardsThreshold;
                }
                return EVREVEL_CardsPlayed % CardsThreshold;
            }
        }

        private bool IsActivating
        {
            get => _isActivating;
            set
            {
                // Changing the flag calls UpdateDisplay so the status and counter follow it.
                AssertMutable();
                _isActivating = value;
                UpdateDisplay();
            }
        }

        private void UpdateDisplay()
        {
            // Remainder 4 means the next Mltx card triggers; e.g. 9 played gives 4, so the relic
            // shows Active.
            Status = (IsActivating || EVREVEL_CardsPlayed % CardsThreshold == 4) ? RelicStatus.Active : RelicStatus.Normal;
            InvokeDisplayAmountChanged();
        }

        public void NotifyCardPlayed(PlayerChoiceContext choiceContext)
        {
            EVREVEL_CardsPlayed++;
            if (EVREVEL_CardsPlayed % CardsThreshold == 0)
            {
                // Started through TaskHelper.RunSafely and not awaited, so the card play does not
                // wait for the mana gain and the one-second pause.
                TaskHelper.RunSafely(DoActivateVisualsAndGainMana(choiceContext));
            }
            UpdateDisplay();
        }

        public override Task BeforeCardPlayed(CardPlay cardPlay)
        {
            if (cardPlay.Card.Owner != Owner)
            {
                return Task.CompletedTask;
            }
            // Checks the card's canonical keywords, so only cards defined with Mltx count.
            if (cardPlay.Card.CanonicalKeywords?.Contains(MyKeywords.Mltx) == true)
            {
                var choiceContext = new ThrowingPlayerChoiceContext();
                NotifyCardPlayed(choiceContext);
            }
            return Task.CompletedTask;
        }

        private async Task DoActivateVisualsAndGainMana(PlayerChoiceContext choiceContext)
        {
            IsActivating = true;
            Flash();

            await ManaConstants.GainMana(Owner!, ManaGain);

            // Holds the counter at 5 for one second before it drops back to the remainder.
            await Cmd.Wait(1f);
            IsActivating = false;
        }
    }
}
