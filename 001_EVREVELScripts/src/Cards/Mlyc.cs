/*
 * A common one-energy skill that targets its player and applies Mlxhtz to the owner: 1 stack, or 2
 * after an upgrade. That stack count is what Mlxzdj's ManaCost variable subtracts from its base of
 * 2. The card can be played only while no card in hand has the Mlcf keyword. Its cast animation
 * and sound run when the play is queued, not in OnPlay. An upgrade also lowers its energy cost to
 * 0.
 */
using MegaCrit.Sts2.Core.Assets;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Characters;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using EVREVEL.Scripts.DynamicVars;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using MegaCrit.Sts2.Core.Nodes.Cards;
using MegaCrit.Sts2.Core.Saves.Runs;
using MegaCrit.Sts2.Core.Extensions;
using System.Collections.Generic;
using System.Linq;
using MegaCrit.Sts2.Core.Context;
using MegaCrit.Sts2.Core.Random;
using MegaCrit.Sts2.Core.Entities.CardRewardAlternatives;
using EVREVEL.Scripts.Powers;
using Godot;
using FileAccess = Godot.FileAccess;
using System.Threading.Tasks;
using System;
using Array = Godot.Collections.Array;

namespace EVREVEL.Scripts.Cards
{
    [RegisterCard(typeof(EvrevelCardPool))]
    public class Mlyc : ModCardTemplate
    {
        private const int energyCost = 1;
        private const CardType type = CardType.Skill;
        private const CardRarity rarity = CardRarity.Common;
        private const TargetType targetType = TargetType.Self;
        private const bool shouldShowInCardLibrary = true;
        private int _maxUpgradeLevel = 1;
        /// <summary>
        /// Number of Mlxhtz stacks applied per play; the MlxhVar shows the same value.
        /// </summary>
        private int _reduceAmount = 1;
        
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
        /// OnUpgrade writes through the key "EVREVEL-Mlxh", so that key has to match the name this
        /// variable is registered under.
        /// </summary>
        protected override IEnumerable<DynamicVar> CanonicalVars =>
        [
            new MlxhVar(_reduceAmount)
        ];

        public override IEnumerable<CardKeyword> CanonicalKeywords =>
        [
            MyKeywords.Mltx,
            MyKeywords.MlJx
        ];

        protected override bool IsPlayable
        {
            get
            {
                // The base rules are checked first; the hand rule below can only block a play,
                // never allow one.
                if (!base.IsPlayable) return false;
                // Only each card's CanonicalKeywords are checked. A single Mlcf card in hand makes
                // count nonzero and the card unplayable.
                var count = PileType.Hand.GetPile(Owner).Cards.Count(card =>
                {
                    var cardKeywords = card.CanonicalKeywords;
                    return cardKeywords != null && cardKeywords.Contains(MyKeywords.Mlcf);
                });
                return count == 0;
            }
        }

        public override CardAssetProfile AssetProfile =>
            new("res://EVREVEL/ui/cards/mlyc.png", FramePath: GetFramePathByType());

        private string GetFramePathByType()
        {
            return type switch
            {
                CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
                CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
                _ => "res://EVREVEL/ui/kakuang/power.png"
            };
        }

        public Mlyc() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
        {
        }
        private void PlayCastSound()
        {
            const string soundPath = "res://EVREVEL/sounds/mlmfrh.mp3";
            // Only this one MP3 is loaded; if loading yields null, the method returns silently.
            var stream = GD.Load<AudioStreamMP3>(soundPath);
            if (stream == null) return;

            var player = new AudioStreamPlayer();
            player.Stream = stream;

            // The player frees itself once playback ends; it is attached to the combat room only
            // when one exists.
            player.Finished += () => player.QueueFree();

            NCombatRoom.Instance?.AddChildSafely(player);

            player.Play();
        }

        /// <summary>
        /// The animation and sound run when the play is queued, so they can come before OnPlay
        /// applies the power.
        /// </summary>
        public override async Task OnEnqueuePlayVfx(Creature? target)
        {
            await CreatureCmd.TriggerAnim(Owner.Creature, "cast", Owner.Character.CastAnimDelay);
            PlayCastSound();
        }

        protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
        {
            // The owner is both the target and the source of the power, with this card as the
            // cause.
            await PowerCmd.Apply<Mlxhtz>(choiceContext, Owner.Creature, _reduceAmount, Owner.Creature, this);
        }
        
        protected override void OnUpgrade()
        {
            // Stacks go from 1 to 2; the new value is copied into the variable so the displayed
            // number matches. Energy then drops from 1 to 0 and goes no lower.
            _reduceAmount += 1;
            DynamicVars["EVREVEL-Mlxh"].BaseValue = _reduceAmount;

            if (EnergyCost.Canonical > 0)
            {
                EnergyCost.UpgradeBy(-1);
            }
        }
    }
}
