/*
 * Hits one enemy a number of times for 1 damage each, flagged Unblockable, Unpowered and Move.
 * After each hit it applies 2 Mlcjxtnlbj and 2 VigorPower to that enemy. With the default 5 hits,
 * that adds up to 5 damage, 10 Mlcjxtnlbj and 10 VigorPower. One of two attack sounds is picked at
 * random and played once, before the hits. Upgrading lowers the energy cost by one and adds two
 * hits, for a total of 7.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.Saves.Runs;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using STS2RitsuLib.Interop.AutoRegistration;
using EVREVEL.Scripts.Powers;
using STS2RitsuLib.Scaffolding.Content;


namespace EVREVEL.Scripts.Cards
{
    [RegisterCard(typeof(EvrevelCardPool))]
    public class MultiHitAttackCard() : ModCardTemplate(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
    {
        private const int energyCost = 1;
        private const CardType type = CardType.Attack;
        private const CardRarity rarity = CardRarity.Uncommon;
        private const TargetType targetType = TargetType.AnyEnemy;
        private const bool shouldShowInCardLibrary = true;
        
        [SavedProperty]
        public int SavedMaxUpgradeLevel
        {
            get => _maxUpgradeLevel;
            set => _maxUpgradeLevel = value;
        }

        private int _maxUpgradeLevel = 1;
        public override int MaxUpgradeLevel => _maxUpgradeLevel;

        public void SetMaxUpgradeLevel(int value) => _maxUpgradeLevel = value;
        /// <summary>
        /// Kept per instance and read by CanonicalVars and the hit loop. Only OnUpgrade changes it.
        /// </summary>
        private int _hitCount = 5;

        private const int MarkPerHit = 2;
        private const int VigorPerHit = 2;

        /// <summary>
        /// HitCount is built from _hitCount at the time this is evaluated. OnUpgrade updates the
        /// var separately so the card text stays in line with the loop.
        /// </summary>
        protected override IEnumerable<DynamicVar> CanonicalVars =>
        [
            new IntVar("HitCount", _hitCount),
            new IntVar("MarkPerHit", MarkPerHit),
            new IntVar("VigorPerHit", VigorPerHit)
        ];

        public override IEnumerable<CardKeyword> CanonicalKeywords => [MyKeywords.Yqtx];
        /// <summary>
        /// Adds the Mlcjxtnlbj hover tip to the card, since the card applies that power.
        /// </summary>
        protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
        [
            HoverTipFactory.FromPower<Mlcjxtnlbj>()
        ];

        public override CardAssetProfile AssetProfile => new(
            PortraitPath: $"res://EVREVEL/ui/cards/mlzytx.png",
            FramePath: GetFramePathByType());

        private static string GetFramePathByType() => type switch
        {
            CardType.Attack => $"res://EVREVEL/ui/kakuang/attack.png",
            CardType.Skill => $"res://EVREVEL/ui/kakuang/skill.png",
            CardType.Power =>$"res://EVREVEL/ui/kakuang/skill.png",
            _ => $"res://EVREVEL/ui/kakuang/skill.png"
        };

        private static readonly string[] RandomSounds = new[]
        {
            "res://EVREVEL/sounds/mlzytx1.mp3",
            "res://EVREVEL/sounds/mlzytx2.mp3"
        };

        /// <summary>
        /// Picks the loader by file extension. Any other extension, or a failed load, leaves audio
        /// null and plays nothing.
        /// </summary>
        private void PlaySound(string soundPath)
        {
            AudioStream? audio = null;
            if (soundPath.EndsWith(".mp3"))
            {
                audio = GD.Load<AudioStreamMP3>(soundPath);
            }
            else if (soundPath.EndsWith(".wav"))
            {
                audio = GD.Load<AudioStreamWav>(soundPath);
            }
            
            if (audio != null)
            {
                var player = new AudioStreamPlayer
                {
                    Stream = audio
                };
                // The player frees itself after playback, so a node added on each play does not
                // build up.
                player.Finished += () => player.QueueFree();
                NCombatRoom.Instance?.AddChildSafely(player);
                player.Play();
            }
        }

        private void PlayRandomAttackSound()
        {
            // A new Random on each call picks one of the two entries with equal odds.
            var rand = new Random();
            int index = rand.Next(RandomSounds.Length);
            PlaySound(RandomSounds[index]);
        }

        protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
        {
            // The card targets any enemy, so a play with no target throws here before any sound or
            // damage.
            ArgumentNullException.ThrowIfNull(cardPlay.Target, nameof(cardPlay.Target));
            var target = cardPlay.Target;

            PlayRandomAttackSound();

            // Each hit is fully awaited, and its powers are applied before the next hit begins.
            for (var i = 0; i < _hitCount; i++)
            {
                await CreatureCmd.Damage(choiceContext, target, 1, ValueProp.Unblockable | ValueProp.Unpowered | ValueProp.Move, Owner.Creature, this);
                await PowerCmd.Apply<Mlcjxtnlbj>(choiceContext, target, MarkPerHit, Owner.Creature, this);
                await PowerCmd.Apply<VigorPower>(choiceContext, target, VigorPerHit, Owner.Creature, this);
            }
        }

        protected override void OnUpgrade()
        {
            if (EnergyCost.Canonical > 0)
            {
                EnergyCost.UpgradeBy(-1);
            }
            _hitCount += 2;
            // The var was created with the earlier value, so it is set again here. For example, 5
            // becomes 7.
            DynamicVars["HitCount"].BaseValue = _hitCount;
        }
    }
}
