/*
 * Defines a rare two-energy attack card with a secondary mana cost, registered into
 * EvrevelCardPool. Playing it runs the cast animation and sound, hits the chosen enemy if there is
 * one, and then has the player pick one card from the discard pile. A clone of that card goes to
 * the bottom of the hand, and the original stays in the discard pile. If the picked card lacks the
 * Cspy keyword, the play ends with RuptureHelper.TriggerRupture using a count of 4. The upgrade
 * cap lives in one field, which the saved property, MaxUpgradeLevel and SetMaxUpgradeLevel all
 * read or write.
 */
using System;
using Godot;
using MegaCrit.Sts2.Core.CardSelection;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Timeline;
using MegaCrit.Sts2.Core.Nodes.CommonUi;
using MegaCrit.Sts2.Core.Nodes.Rooms; 
using MegaCrit.Sts2.Core.Saves.Runs;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.DynamicVars;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Pools;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Combat.SecondaryResources;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Localization;
using STS2RitsuLib.Scaffolding.Content;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace EVREVEL.Scripts.Cards
{
    [RegisterCard(typeof(EvrevelCardPool))]
    public class Csjchx : ModCardTemplate
    {
        private const int energyCost = 2;
        private const CardType type = CardType.Attack;
        private const CardRarity rarity = CardRarity.Rare;
        private const TargetType targetType = TargetType.AnyEnemy;
        private const bool shouldShowInCardLibrary = true;
        private const int BaseManaCost = 2;
        /// <summary>
        /// Exposed through SavedMaxUpgradeLevel, which carries [SavedProperty], so a cap changed
        /// via SetMaxUpgradeLevel is stored with the card instead of reverting to 1.
        /// </summary>
        private int _maxUpgradeLevel = 1;
        /// <summary>
        /// Instance state rather than a constant because OnUpgrade raises it by 4 (12 becomes 16)
        /// and writes it back into the damage var.
        /// </summary>
        private int _damageAmount = 12;
        /// <summary>
        /// The same constant feeds both EdbhVar, for card text, and TriggerRupture, so the shown
        /// count and the applied count cannot drift apart.
        /// </summary>
        private const int resolveExhaustTotalCount = 4;

        [SavedProperty]
        public int SavedMaxUpgradeLevel
        {
            get => _maxUpgradeLevel;
            set => _maxUpgradeLevel = value;
        }
        public override int MaxUpgradeLevel => _maxUpgradeLevel;
        public void SetMaxUpgradeLevel(int value)
        {
            _maxUpgradeLevel = value;
        }

        /// <summary>
        /// ManaCost is computed per read from the owner's current Mlxhtz amount. A card with no
        /// owner or creature reads as 0 and shows the base 2.
        /// </summary>
        protected override IEnumerable<DynamicVar> CanonicalVars => [
            ModCardVars.Computed(
                "ManaCost",
                BaseManaCost,
                (card, _) =>
                {
                    var owner = card?.Owner?.Creature;
                    var mlxhtzAmount = owner?.GetPowerAmount<Mlxhtz>() ?? 0;
                    // Amounts of zero or below keep the base value, so a negative amount cannot
                    // raise the cost. Otherwise the result is floored at 0: Mlxhtz 1 gives 1, and
                    // Mlxhtz 3 gives max(0, -1) = 0.
                    return mlxhtzAmount > 0 ? Math.Max(0, BaseManaCost - mlxhtzAmount) : BaseManaCost;
                }
            ),
            new DamageVar(_damageAmount, DamageProps.card),
            new EdbhVar(resolveExhaustTotalCount)
        ];
        public override IEnumerable<CardKeyword> CanonicalKeywords => [MyKeywords.Cspy, MyKeywords.Mltx];

        public override CardAssetProfile AssetProfile => new(
            PortraitPath: "res://EVREVEL/ui/cards/csjchx.png",
            FramePath: GetFramePathByType(),
            OverlayScenePath: "res://EVREVEL/scenes/cards/overlays/cspy.tscn"
        );
        /// <summary>
        /// Because type is the constant Attack, this switch always resolves to the attack frame.
        /// </summary>
        private string GetFramePathByType()
        {
            return type switch
            {
                CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
                CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
                CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
                _ => "res://EVREVEL/ui/kakuang/default.png"
            };
        }
        public Csjchx()
            : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
        {
            // Registers the mana cost at the base value 2. The Mlxhtz reduction appears only in
            // the ManaCost display var computed above.
            this.SecondaryCosts().Set(ManaConstants.FullId, BaseManaCost);
        }
        private void PlayCastSound()
        {
            // A missing resource makes the method return without sound, so the rest of OnPlay
            // still runs.
            var stream = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mledsf.mp3");
            if (stream == null)
                return;

            var player = new AudioStreamPlayer();
            player.Stream = stream;
            // The player node frees itself once playback ends, so each cast does not leave an
            // audio node behind.
            player.Finished += () => player.QueueFree();

            // The node is parented to the combat room before Play is called; outside a combat room
            // the add is skipped.
            NCombatRoom.Instance?.AddChildSafely(player);

            player.Play();
        }
        private async Task TriggerRupture(PlayerChoiceContext choiceContext)
        {
            await RuptureHelper.TriggerRupture(
                choiceContext,
                Owner,
                resolveExhaustTotalCount,
                this
            );
        }
        /// <summary>
        /// Steps run in a fixed order: animation, sound, damage, discard-pile pick, clone into
        /// hand, and then the conditional rupture.
        /// </summary>
        protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
        {
            await CreatureCmd.TriggerAnim(
                Owner.Creature,
                "Cast",
                Owner.Character.CastAnimDelay
            );

            PlayCastSound();
            // With no target the damage is skipped, but the discard-pile selection below still
            // happens.
            if (cardPlay.Target != null)
            {
                // Damage is read from the var's BaseValue, which OnUpgrade keeps in sync with
                // _damageAmount.
                await DamageCmd.Attack(DynamicVars.Damage.BaseValue)
                    .FromCard(this, cardPlay)
                    .Targeting(cardPlay.Target)
                    .WithHitFx("vfx/vfx_starry_impact")
                    .Execute(choiceContext);
            }

            var discardPile = PileType.Discard.GetPile(Owner);
            // ToList snapshots the pile so the selection works on a fixed list.
            var candidates = discardPile.Cards.ToList();

            // An empty discard pile ends the play here, with no clone and no rupture.
            if (candidates.Count > 0)
            {
                var prefs = new CardSelectorPrefs(
                    new LocString("cards", "CSJCHX_SELECT_TITLE"), 1
                );

                var selectedCards = await CardSelectCmd.FromSimpleGrid(
                    choiceContext,
                    candidates,   
                    Owner,        
                    prefs
                );

                // A null or empty selection also skips the clone and the rupture.
                if (selectedCards != null && selectedCards.Any())
                {
                    var selected = selectedCards.First();

                    // Both the canonical and the current keyword sets are checked, so a Cspy
                    // gained at runtime also counts.
                    bool hasCspy = selected.CanonicalKeywords?.Contains(MyKeywords.Cspy) == true
                               || (selected.Keywords is not null && selected.Keywords.Contains(MyKeywords.Cspy));

                    // The clone is what enters the hand; the selected card itself is left in the
                    // discard pile.
                    var clonedCard = selected.CreateClone();

                    var result = await CardPileCmd.AddGeneratedCardToCombat(
                        clonedCard,
                        PileType.Hand,
                        Owner,
                        CardPilePosition.Bottom
                    );


                    CardCmd.PreviewCardPileAdd(result, 1.5f, CardPreviewStyle.MessyLayout);

                    // Rupture is the cost of fetching a non-Cspy card; picking a Cspy card avoids
                    // it.
                    if (!hasCspy)
                    {
                        await TriggerRupture(choiceContext);
                    }
                }
            }
        }
        protected override void OnUpgrade()
        {
            // Each call adds 4, so with the default cap of 1 the damage goes from 12 to 16.
            _damageAmount += 4;
            DynamicVars.Damage.BaseValue = _damageAmount;
        }
    }
}
