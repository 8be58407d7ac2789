/*
 * Defines a zero-energy curse token whose secondary mana cost is 3, with no upgrades and no
 * in-combat generation. Playing it only starts a cast sound. At turn end while it is in hand, it
 * starts three overlapping sounds, awaits the "csdebuff" animation and applies 3 Mlyq to its
 * owner. Unless the owner holds the Mlrhj relic, it then spends up to 2 mana. Last, it reads the
 * owner's Mlyq amount and, if that exceeds 7 and CombatState is set, adds a newly created Mlcs05ys
 * card to the draw pile at a random position. Because of this order, the threshold check sees the
 * stacks applied in the same trigger.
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
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Combat.SecondaryResources;
using STS2RitsuLib.Scaffolding.Content;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace EVREVEL.Scripts.Cards
{
    [RegisterCard(typeof(EvrevelCardPool))]
    public class Mlcs05 : ModCardTemplate
    {
        private const int energyCost = 0;
        private const CardType type = CardType.Curse;
        private const CardRarity rarity = CardRarity.Token;
        private const TargetType targetType = TargetType.Self;
        private const bool shouldShowInCardLibrary = false;
        /// <summary>
        /// Charged as the secondary cost when the card is played; this is separate from the smaller
        /// turn-end drain.
        /// </summary>
        private const int BaseManaReduceOnPlay = 3;
        /// <summary>
        /// Upper bound for the turn-end drain; the amount actually spent is clamped to the mana the
        /// owner has.
        /// </summary>
        private const int ManaReduceOnEnd = 2;
        private const int CurseIncrease = 3;
        /// <summary>
        /// A strict threshold: an Mlyq amount of 7 does nothing, and 8 or more adds a card.
        /// </summary>
        private const int MlyqThreshold = 7;

        public override int MaxUpgradeLevel => 0; 
        public override bool CanBeGeneratedInCombat => false;
        public override bool CanBeGeneratedByModifiers => false;
        
        public override IEnumerable<CardKeyword> CanonicalKeywords =>
            new[] { CardKeyword.Exhaust, CardKeyword.Ethereal, MyKeywords.Mlcf };

        public override bool HasTurnEndInHandEffect => true;

        private bool HasMlrhjRelic()
        {
            return Owner.Relics.Any(r => r is Relics.Mlrhj);
        }

        /// <summary>
        /// The first var starts at 0 and links a shared hover tip from static_hover_tips. Unlike in
        /// Mlcs02 to Mlcs04, the MlxhVar is built from CurseIncrease (3), not from the mana cost.
        /// </summary>
        protected override IEnumerable<DynamicVar> CanonicalVars => new DynamicVar[]
        {
            new DynamicVar("EVREVEL-MLCS05-MANA-REWARD", 0m).WithSharedTooltip("EVREVEL-MLCS05-EXTRA", "static_hover_tips"),
            new MlxhVar(CurseIncrease)
        };

        public override CardAssetProfile AssetProfile => new CardAssetProfile(
            "res://EVREVEL/ui/cards/mlcs05.png", null,
            "res://EVREVEL/ui/kakuang/cscfk.png", "res://EVREVEL/ui/kakuang/cscfkhf.png", null, null, null,
            "res://EVREVEL/ui/kakuang/cscfkhf.png", null, null, null, null, null, null, null, null, null, null, null,
            null, null, null, null,
            null, null, null,
            CardVisualStyle.Default
        );

        public Mlcs05() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
        {
            var cost = this.SecondaryCosts();
            // Sets the mana cost of 3 under ManaConstants.FullId once, at construction.
            cost.Set(ManaConstants.FullId, BaseManaReduceOnPlay);
        }

        // 音效播放方法
        private void PlaySound(string soundPath)
        {
            AudioStream soundStream = null;
            // Only .mp3 and .wav paths load a stream; anything else plays nothing.
            if (soundPath.EndsWith(".mp3"))
                soundStream = GD.Load<AudioStreamMP3>(soundPath);
            else if (soundPath.EndsWith(".wav"))
                soundStream = GD.Load<AudioStreamWav>(soundPath);

            if (soundStream != null)
            {
                var audioPlayer = new AudioStreamPlayer();
                audioPlayer.Stream = soundStream;
                // The player frees itself when done, so the many sounds each trigger starts do not
                // leave nodes behind.
                audioPlayer.Finished += () => audioPlayer.QueueFree();
                NCombatRoom.Instance?.AddChildSafely(audioPlayer);
                audioPlayer.Play();
            }
        }

        private void PlayRandomSound()
        {
            Random random = new Random();
            // The index runs from 0 to 6, one for each of the seven clips.
            int randomIndex = random.Next(RandomSounds.Length);
            PlaySound(RandomSounds[randomIndex]);
        }

        private static readonly string[] RandomSounds = new string[]
        {
            "res://EVREVEL/sounds/yj1.wav", "res://EVREVEL/sounds/yj2.wav", "res://EVREVEL/sounds/yj3.wav",
            "res://EVREVEL/sounds/yj4.wav", "res://EVREVEL/sounds/yj5.wav", "res://EVREVEL/sounds/yj6.wav",
            "res://EVREVEL/sounds/yj7.wav"
        };

        protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
        {
            // There is no await, so the method runs synchronously and returns a completed task.
            PlaySound("res://EVREVEL/sounds/castyx.mp3");
        }

        // 回合结束：诅咒 + 扣除魔力 + 诅咒过高时洗入卡牌
        protected override async Task OnTurnEndInHand(PlayerChoiceContext choiceContext)
        {
            // None of the three sound calls is awaited, so all start at once, just before the
            // awaited animation.
            PlaySound("res://EVREVEL/sounds/csdcyx.wav"); 
            PlaySound("res://EVREVEL/sounds/cs0506.mp3");
            PlayRandomSound();
            await CreatureCmd.TriggerAnim(Owner.Creature, "csdebuff", Owner.Character.CastAnimDelay);

            // 赋予诅咒状态
            await PowerCmd.Apply<Mlyq>(
                choiceContext,
                Owner.Creature,
                CurseIncrease,
                Owner.Creature,
                this
            );

            // 魔力消耗
            bool hasRelic = HasMlrhjRelic();
            // The relic gates only the mana drain; the Mlyq application above and the threshold
            // check below run either way.
            if (!hasRelic)
            {
                // 读取当前魔力
                int currentMana = SecondaryResourceCmd.Get(Owner, ManaConstants.FullId);
                // Clamps to the mana on hand: with 5 mana, 2 are spent; with 1 mana, only 1; with
                // 0, the spend below is skipped.
                int manaReduce = Math.Min(ManaReduceOnEnd, currentMana);

                // This also keeps Spend from being called with zero or a negative reading.
                if (manaReduce > 0)
                {
                    // 扣除基础魔力
                    await SecondaryResourceCmd.Spend(
                        Owner,
                        ManaConstants.FullId,
                        manaReduce,
                        null,
                        null
                    );
                }
            }

            // 诅咒超过阈值时加入卡牌
            int currentMlyq = Owner.Creature.GetPowerAmount<Mlyq>();
            // This reads the total after this trigger's application, so a reading of 8 adds a card
            // and 7 does not. Nothing in this method lowers Mlyq, so each later trigger above 7
            // adds another copy. When CombatState is null, card creation is skipped.
            if (currentMlyq > MlyqThreshold && CombatState != null)
            {
                // The new card is created for the same owner, so it lands in that player's draw
                // pile.
                var card = CombatState.CreateCard<Mlcs05ys>(Owner);
                await CardPileCmd.Add(
                    card,
                    PileType.Draw,
                    CardPilePosition.Random,
                    null,
                    false
                );
            }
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
