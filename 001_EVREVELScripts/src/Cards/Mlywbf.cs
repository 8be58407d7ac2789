/*
 * A zero-cost uncommon Skill that, when played, runs a cast animation and sound, grants energy,
 * and applies Mlyq to its owner. It then offers the Yqtx-keyword cards in the owner's draw pile
 * for selection and moves any chosen card into hand. The energy amount is held in _energyGain,
 * which both OnPlay and the Energy dynamic var read, and OnUpgrade raises it by one so the two
 * stay in step. The maximum upgrade level is a field exposed through a saved property and a public
 * setter rather than a constant, so callers can change how many upgrades the card allows.
 */
using Godot;
using EVREVEL.Scripts.DynamicVars;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Timeline;
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using MegaCrit.Sts2.Core.CardSelection;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Nodes.Vfx.Backgrounds;
using MegaCrit.Sts2.Core.Saves.Runs;
using MegaCrit.Sts2.Core.Sounds;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static STS2RitsuLib.Scaffolding.Content.ModelArt;

namespace EVREVEL.Scripts.Cards
{
    [RegisterCard(typeof(EvrevelCardPool))]
    [RequireEpoch(typeof(EVREVELVictoryEpoch))]
    public class Mlywbf : ModCardTemplate
    {
        private const int energyCost = 0;
        private const CardType type = CardType.Skill;
        private const CardRarity rarity = CardRarity.Uncommon;
        private const TargetType targetType = TargetType.Self;
        private const bool shouldShowInCardLibrary = true;

        /// <summary>
        /// Backs MaxUpgradeLevel and starts at 1; SavedMaxUpgradeLevel reads and writes this same
        /// field, so a limit changed through SetMaxUpgradeLevel is what the saved property carries.
        /// </summary>
        private int _maxUpgradeLevel = 1;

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
        /// Energy granted on play: 3 at first, 4 after one upgrade. CanonicalVars seeds the Energy
        /// var from this field each time it is read.
        /// </summary>
        private int _energyGain = 3;

        protected override IEnumerable<DynamicVar> CanonicalVars => new DynamicVar[]
        {
            new EnergyVar(_energyGain),
            new YqxhVar(5)
        };

        public override IEnumerable<CardKeyword> CanonicalKeywords =>
        [
            MyKeywords.Yqtx
        ];

        public override CardAssetProfile AssetProfile => new(
            "res://EVREVEL/ui/cards/mlywbf.png", FramePath: GetFramePathByType());

        private string GetFramePathByType()
        {
            // The switch reads this local, which is fixed to Skill, so the skill frame path is the
            // one returned.
            CardType cardType = CardType.Skill;
            return cardType switch
            {
                CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
                CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
                CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
                _ => CustomFramePath ?? string.Empty
            };
        }

        public Mlywbf() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary) { }

        private void PlayCastSound()
        {
            var soundStream = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mledsf.mp3");
            // If the stream fails to load, the sound is skipped and the rest of the play goes on
            // unchanged.
            if (soundStream != null)
            {
                var player = new AudioStreamPlayer();
                player.Stream = soundStream;
                // Frees the player node once playback ends, so casts do not pile up audio nodes in
                // the room.
                player.Finished += () => player.QueueFree();
                NCombatRoom.Instance?.AddChildSafely(player);
                player.Play();
            }
        }

        protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
        {
            await CreatureCmd.TriggerAnim(Owner.Creature, "yqact", Owner.Character.CastAnimDelay);

            PlayCastSound();

            await PlayerCmd.GainEnergy(_energyGain, Owner);

            // Stack count comes from the "EVREVEL-Yqxh" dynamic var, which is declared as 5 in
            // CanonicalVars.
            await PowerCmd.Apply<Mlyq>(
                choiceContext,
                Owner.Creature,
                DynamicVars["EVREVEL-Yqxh"].BaseValue,
                Owner.Creature,
                this
            );

            // Only the owner's draw pile is searched. A card is kept when its canonical keywords
            // include Yqtx, and a null keyword list counts as not matching.
            var drawPile = PileType.Draw.GetPile(Owner);
            var yqtxCards = drawPile.Cards.Where(c => c.CanonicalKeywords != null && c.CanonicalKeywords.Contains(MyKeywords.Yqtx)).ToList();

            // With no matching card in the draw pile, the selection grid is never opened.
            if (yqtxCards.Count > 0)
            {
                var prefs = new CardSelectorPrefs(new LocString("cards", "EVREVEL_YWBF_SELECT_YQTX"), 0, 1);
                var selectedCards = await CardSelectCmd.FromSimpleGrid(choiceContext, yqtxCards, Owner, prefs);

                // The result is checked for null and for emptiness, so choosing nothing moves no
                // card.
                if (selectedCards != null && selectedCards.Any())
                {
                    foreach (var card in selectedCards)
                    {
                        await CardPileCmd.Add(card, PileType.Hand);
                    }
                }
            }
        }

        protected override void OnUpgrade()
        {
            // Raises both the field that OnPlay grants and the Energy var shown on the card.
            // Changing only one would make the card text and the granted energy differ.
            _energyGain++;
            DynamicVars.Energy.BaseValue = _energyGain;
        }
    }
}
