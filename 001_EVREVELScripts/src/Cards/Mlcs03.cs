/*
 * Defines a zero-energy curse token that costs 2 mana through the secondary cost system and cannot
 * be upgraded or generated in combat. Playing it only starts a cast sound; its weight is in the
 * turn-end-in-hand hook. There it starts two overlapping sounds and awaits the "csdebuff"
 * animation. It then applies 1 Weak to its owner unless the owner holds the Mlrhj relic, and
 * afterwards applies 2 Mlyq in every case. HasMlrhjRelic is the only gate, and it is checked on
 * each trigger rather than cached.
 */
using Godot;
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.DynamicVars;
using EVREVEL.Scripts.Powers;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Combat.SecondaryResources;
using STS2RitsuLib.Scaffolding.Content;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using MegaCrit.Sts2.Core.Models.Relics;
using MegaCrit.Sts2.Core.Models.Powers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace EVREVEL.Scripts.Cards
{
    [RegisterCard(typeof(EvrevelCardPool))]
    public class Mlcs03 : ModCardTemplate
    {
        private const int energyCost = 0;
        private const CardType type = CardType.Curse;
        private const CardRarity rarity = CardRarity.Token;
        private const TargetType targetType = TargetType.Self;
        private const bool shouldShowInCardLibrary = false;
        private const int BaseManaReduce = 2;
        private const int CurseIncrease = 2;

        /// <summary>
        /// Zero caps upgrades, which is why OnUpgrade below is empty.
        /// </summary>
        public override int MaxUpgradeLevel => 0;
        public override bool CanBeGeneratedInCombat => false;
        public override bool CanBeGeneratedByModifiers => false;
        
        /// <summary>
        /// Exhaust and Ethereal are base-game keywords; Mlcf comes from the mod's MyKeywords.
        /// </summary>
        public override IEnumerable<CardKeyword> CanonicalKeywords =>
            new[] { CardKeyword.Exhaust, CardKeyword.Ethereal, MyKeywords.Mlcf };

        public override bool HasTurnEndInHandEffect => true;

        private bool HasMlrhjRelic()
        {
            // A type test against Relics.Mlrhj, so one copy of that relic is enough; an empty
            // relic list returns false.
            return Owner.Relics.Any(r => r is Relics.Mlrhj);
        }

        /// <summary>
        /// MlxhVar carries the same value 2 that the constructor sets as the mana cost.
        /// </summary>
        protected override IEnumerable<DynamicVar> CanonicalVars => new DynamicVar[]
        {
            new MlxhVar(BaseManaReduce)
        };

        public override CardAssetProfile AssetProfile => new CardAssetProfile(
            "res://EVREVEL/ui/cards/mlcs03.png", null,
            "res://EVREVEL/ui/kakuang/cscfk.png", "res://EVREVEL/ui/kakuang/cscfkhf.png", null, null, null,
            "res://EVREVEL/ui/kakuang/cscfkhf.png", null, null, null, null, null, null, null, null, null, null, null,
            null, null, null, null,
            null, null, null,
            CardVisualStyle.Default
        );

        public Mlcs03() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
        {
            var cost = this.SecondaryCosts();
            // Sets a mana cost of 2 under ManaConstants.FullId, fixed for the life of this
            // instance.
            cost.Set(ManaConstants.FullId, BaseManaReduce);
        }

        private void PlaySound(string soundPath)
        {
            AudioStream soundStream = null;
            // Only .mp3 and .wav paths load; other extensions leave soundStream null and skip
            // playback.
            if (soundPath.EndsWith(".mp3"))
                soundStream = GD.Load<AudioStreamMP3>(soundPath);
            else if (soundPath.EndsWith(".wav"))
                soundStream = GD.Load<AudioStreamWav>(soundPath);

            if (soundStream != null)
            {
                var audioPlayer = new AudioStreamPlayer();
                audioPlayer.Stream = soundStream;
                // The player frees itself when playback finishes, so repeated triggers do not
                // accumulate nodes.
                audioPlayer.Finished += () => audioPlayer.QueueFree();
                NCombatRoom.Instance?.AddChildSafely(audioPlayer);
                audioPlayer.Play();
            }
        }

        private void PlayRandomSound()
        {
            Random random = new Random();
            // Next(RandomSounds.Length) yields 0 through 6 for the seven clips, so every entry is
            // reachable.
            int randomIndex = random.Next(RandomSounds.Length);
            PlaySound(RandomSounds[randomIndex]);
        }

        /// <summary>
        /// Static and shared by all instances; it is indexed by its own length, so clips can be
        /// added or removed without other edits.
        /// </summary>
        private static readonly string[] RandomSounds = new string[]
        {
            "res://EVREVEL/sounds/yj1.wav", "res://EVREVEL/sounds/yj2.wav", "res://EVREVEL/sounds/yj3.wav",
            "res://EVREVEL/sounds/yj4.wav", "res://EVREVEL/sounds/yj5.wav", "res://EVREVEL/sounds/yj6.wav",
            "res://EVREVEL/sounds/yj7.wav"
        };

        protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
        {
            // The async method contains no await, so it runs synchronously to the end and returns
            // a completed task.
            PlaySound("res://EVREVEL/sounds/castyx.mp3");
        }

        protected override async Task OnTurnEndInHand(PlayerChoiceContext choiceContext)
        {
            // Not awaited, so this sound and the random clip on the next line start in the same
            // frame and overlap.
            PlaySound("res://EVREVEL/sounds/csdcyx.wav"); 
            PlayRandomSound();
            
            await CreatureCmd.TriggerAnim(Owner.Creature, "csdebuff", Owner.Character.CastAnimDelay);

            // Read on each trigger, so gaining or losing the relic mid-combat affects the next
            // turn end.
            bool hasRelic = HasMlrhjRelic();
            if (!hasRelic)
            {
                // Weak 1 lands before Mlyq and only without the relic; the owner is both target
                // and source, and this card is the cause.
                await PowerCmd.Apply<WeakPower>(
                    choiceContext,
                    Owner.Creature,
                    1,
                    Owner.Creature,
                    this
                );
            }

            // Applied whether or not the relic is held, so the relic removes only the Weak.
            await PowerCmd.Apply<Mlyq>(
                choiceContext,
                Owner.Creature,
                CurseIncrease,
                Owner.Creature,
                this
            );
        }
        
        public override async Task OnEnqueuePlayVfx(Creature target)
        {
            // Uses the same CastAnimDelay as the turn-end animation.
            await CreatureCmd.TriggerAnim(Owner.Creature, "attack", Owner.Character.CastAnimDelay);
        }
        
        protected override void OnUpgrade()
        {
        }
    }
}
