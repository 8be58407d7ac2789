/*
 * Plays an animation, applies Mlyq to the card's owner, then makes the other Yqtx cards in hand
 * free to play. The amount of Mlyq comes from the base value of the card's YqxhVar, which starts
 * at 4. Every other card in hand whose canonical keywords include Yqtx has its energy cost set to
 * 0 for this turn or until it is played. Upgrading adds Retain and changes no numbers. The upgrade
 * cap is kept in a saved property, so it is restored with the run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Saves.Runs;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.DynamicVars;
using EVREVEL.Scripts.Pools;
using STS2RitsuLib.Interop.AutoRegistration;
using EVREVEL.Scripts.Powers;
using STS2RitsuLib.Scaffolding.Content;


namespace EVREVEL.Scripts.Cards
{
    [RegisterCard(typeof(EvrevelCardPool))]
    public class CurseGainCard() : ModCardTemplate(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
    {
        private const int energyCost = 1;
        private const CardType type = CardType.Skill;
        private const CardRarity rarity = CardRarity.Uncommon;
        private const TargetType targetType = TargetType.Self;
        private const bool shouldShowInCardLibrary = true;

        /// <summary>
        /// Save and load read and write _maxUpgradeLevel through this property, so a raised cap is
        /// kept in the run save.
        /// </summary>
        [SavedProperty]
        public int SavedMaxUpgradeLevel
        {
            get => _maxUpgradeLevel;
            set => _maxUpgradeLevel = value;
        }

        /// <summary>
        /// Starts at 1. Only SetMaxUpgradeLevel or a loaded save changes it, and MaxUpgradeLevel
        /// reports it directly.
        /// </summary>
        private int _maxUpgradeLevel = 1;
        public override int MaxUpgradeLevel => _maxUpgradeLevel;

        public void SetMaxUpgradeLevel(int value) => _maxUpgradeLevel = value;
        protected override IEnumerable<DynamicVar> CanonicalVars =>
        [
            new YqxhVar(4)
        ];

        public override IEnumerable<CardKeyword> CanonicalKeywords => [MyKeywords.Yqtx];

        public override CardAssetProfile AssetProfile => new(
            PortraitPath: "res://EVREVEL/ui/cards/mlzw.png",
            FramePath: GetFramePathByType());

        /// <summary>
        /// Because type is the constant Skill, this always returns the skill frame. The Power and
        /// default cases also map to the skill frame.
        /// </summary>
        private static string GetFramePathByType() => type switch
        {
            CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
            CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
            CardType.Power => "res://EVREVEL/ui/kakuang/skill.png",
            _ => "res://EVREVEL/ui/kakuang/skill.png"
        };

        protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
        {
            // The animation is awaited before any effect, so its delay comes before the power is
            // applied.
            await CreatureCmd.TriggerAnim(Owner.Creature, "yqact", Owner.Character.CastAnimDelay);

            // This key must match the YqxhVar declared in CanonicalVars; it reads the base
            // value.
            int curseGain = (int)DynamicVars["EVREVEL-Yqxh"].BaseValue;
            await PowerCmd.Apply<Mlyq>(choiceContext, Owner.Creature, curseGain, Owner.Creature, this);

            var handCards = PileType.Hand.GetPile(Owner).Cards;
            // The card being played is excluded. A null keyword list counts as no match through
            // the == true test. ToList takes a snapshot before any cost is changed.
            var yqtxCards = handCards.Where(card => card != this && card.CanonicalKeywords?.Contains(MyKeywords.Yqtx) == true).ToList();
            foreach (var card in yqtxCards)
            {
                // Only this turn's cost is changed, so a card that is not played gets its normal
                // cost back at the end of the turn.
                card.EnergyCost.SetThisTurnOrUntilPlayed(0);
            }
        }

        protected override void OnUpgrade()
        {
            AddKeyword(CardKeyword.Retain);
        }
    }
}
