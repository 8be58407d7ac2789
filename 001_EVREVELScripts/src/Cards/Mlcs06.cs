/*
 * Defines a zero-energy status card that also carries a secondary mana cost of 5 and is exhaust,
 * ethereal and Mlcf. Queuing it runs an attack animation, and playing it only plays a cast sound.
 * Its real effect is in OnTurnEndInHand: it plays three sounds and a debuff animation, then
 * applies 5 Mlyq to the owner. If the owner's Mlyq then exceeds 7, the method adds a new Mlcsyq2
 * at a random spot in the draw pile, and that copy becomes free this turn or until played when the
 * owner holds Mlbxzj. PlaySound and PlayRandomSound handle all audio by attaching a self-freeing
 * player to the combat room.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Helpers;
using STS2RitsuLib.Combat.SecondaryResources;
using STS2RitsuLib.Cards.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using static EVREVEL.Scripts.Keywords.MyKeywords;
using EVREVEL.Scripts.DynamicVars;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Cards
{
    [RegisterCard(typeof(EvrevelCardPool))]
    public class Mlcs06 : ModCardTemplate
    {
        /// <summary>
        /// Pool that PlayRandomSound picks one entry from, index 0 to 6.
        /// </summary>
        private static readonly string[] RandomSounds =
        [
            "res://EVREVEL/sounds/yj1.wav",
            "res://EVREVEL/sounds/yj2.wav",
            "res://EVREVEL/sounds/yj3.wav",
            "res://EVREVEL/sounds/yj4.wav",
            "res://EVREVEL/sounds/yj5.wav",
            "res://EVREVEL/sounds/yj6.wav",
            "res://EVREVEL/sounds/yj7.wav"
        ];

        /// <summary>
        /// Chooses the loader by file extension; a path ending in neither .mp3 nor .wav gives no
        /// stream, so nothing plays. Each call makes its own AudioStreamPlayer, so back-to-back
        /// calls overlap instead of cutting each other off.
        /// </summary>
        private void PlaySound(string soundPath)
        {
            AudioStream? audioStream = null;

            if (soundPath.EndsWith(".mp3"))
            {
                audioStream = GD.Load<AudioStreamMP3>(soundPath);
            }
            else if (soundPath.EndsWith(".wav"))
            {
                audioStream = GD.Load<AudioStreamWav>(soundPath);
            }

            if (audioStream != null)
            {
                AudioStreamPlayer player = new();
                player.Stream = audioStream;
                // Frees the player node once its sound ends, so repeated plays don't pile up nodes
                // in the room.
                player.Finished += () => player.QueueFree();

                // The ?. skips attaching the player when there is no combat room instance.
                NCombatRoom.Instance?.AddChildSafely(player);
                player.Play();
            }
        }

        private void PlayRandomSound()
        {
            // 播放随机音效
            var random = new System.Random();
            // Next(Length) returns 0 to Length-1, so every entry can be picked and the index never
            // runs past the end.
            int index = random.Next(RandomSounds.Length);
            PlaySound(RandomSounds[index]);
        }

        private const int energyCost = 0;
        private const CardType type = CardType.Status;
        private const CardRarity rarity = CardRarity.Status;
        private const TargetType targetType = TargetType.Self;
        private const bool shouldShowInCardLibrary = false;
        
        public override int MaxUpgradeLevel => 0;
        public override bool CanBeGeneratedInCombat => false;
        public override bool CanBeGeneratedByModifiers => false;

        public override IEnumerable<CardKeyword> CanonicalKeywords =>
        [
            CardKeyword.Exhaust, 
            CardKeyword.Ethereal,
            Mlcf
        ];

        public override bool HasTurnEndInHandEffect => true;

        /// <summary>
        /// BaseManaCost is the secondary mana cost set in the constructor, CurseIncrease is the
        /// Mlyq added at turn end, and MlyqThreshold is the total that must be exceeded afterwards.
        /// </summary>
        private const int BaseManaCost = 5;
        private const int CurseIncrease = 5;
        private const int MlyqThreshold = 7;

        /// <summary>
        /// The reward variable starts at 0 and is not changed in this class; it carries the shared
        /// tooltip key.
        /// </summary>
        protected override IEnumerable<DynamicVar> CanonicalVars =>
        [
            new DynamicVar("EVREVEL-MLCS06-MANA-REWARD", 0).WithSharedTooltip("EVREVEL-MLCS06-EXTRA")
        ];

        public override CardAssetProfile AssetProfile => new(
            PortraitPath: "res://EVREVEL/ui/cards/mlcs06.png",
            PortraitArtPathCanBeNull: null,
            FramePortraitPath: "res://EVREVEL/ui/kakuang/cscfk.png",
            FramePortraitBgPath: "res://EVREVEL/ui/kakuang/cscfkhf.png",
            FrameEnergyCostPath: null,
            FrameEnergyCostAffordablePathCanBeNull: null,
            FrameStarCostPathCanBeNull: null,
            TextBannerPathCanBeNull: "res://EVREVEL/ui/kakuang/cscfkhf.png");

        public Mlcs06()
            : base(
                energyCost,
                type,
                rarity,
                targetType,
                shouldShowInCardLibrary)
        {
            // Registers the 5 mana secondary cost under ManaConstants.FullId, on top of the 0
            // energy given to the base.
            this.SecondaryCosts().Set(ManaConstants.FullId, BaseManaCost);
        }

        protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
        {
            // Playing does nothing beyond this sound; the lasting effects come from
            // OnTurnEndInHand.
            PlaySound("res://EVREVEL/sounds/castyx.mp3"); // 播放 castyx.mp3 音效
        }

        protected override async Task OnTurnEndInHand(PlayerChoiceContext choiceContext)
        {
            // 播放音效
            PlaySound("res://EVREVEL/sounds/csdcyx.wav"); // 播放 csdcyx.wav 音效
            PlaySound("res://EVREVEL/sounds/cs0506.mp3"); // 播放 cs0506.mp3 音效
            PlayRandomSound(); // 播放随机音效

            // 播放动画
            await CreatureCmd.TriggerAnim(
                Owner.Creature,
                "csdebuff",
                Owner.Character.CastAnimDelay
            );

            // 获得「你的曼玗」 Mlyq X5
            await PowerCmd.Apply<Mlyq>(
                choiceContext,
                Owner.Creature,
                CurseIncrease,
                Owner.Creature,
                this
            );

            // 检查当前「你的曼玗」数量是否大于 7
            int currentMlyq = Owner.Creature.GetPowerAmount<Mlyq>();
            // Read after the apply, so it sees the new total. If Apply adds to the stack, 3 Mlyq
            // before gives 3+5=8 > 7 and a card is added, while 2 before gives 7, which fails the
            // strict check.
            if (currentMlyq > MlyqThreshold)
            {
                // 向抽牌堆中洗入「猫猫式长型切割机 Mlcsyq2」卡牌
                if (CombatState == null) return;
                
                // The null check sits inside the threshold branch, so with no combat state the
                // Mlyq is still applied but no card is made.
                var card = CombatState.CreateCard<Mlcsyq2>(Owner);
                // CardPilePosition.Random places the new card at a random point in the draw pile.
                await CardPileCmd.Add(card, PileType.Draw, CardPilePosition.Random);

                // 如果持有「巨盐的抗藐」，将其设为 0 费
                var relic = Owner.GetRelic<EVREVEL.Scripts.Relics.Mlbxzj>();
                // Only the relic's presence matters; the cost cut touches only this new copy, for
                // this turn or until it is played.
                if (relic != null)
                {
                    card.EnergyCost.SetThisTurnOrUntilPlayed(0);
                }
            }
        }

        /// <summary>
        /// Runs when the card is queued to play and uses the attack animation, while the turn-end
        /// hook uses csdebuff.
        /// </summary>
        public override async Task OnEnqueuePlayVfx(Creature? target)
        {
            await CreatureCmd.TriggerAnim(
                Owner.Creature,
                "attack",
                Owner.Character.CastAnimDelay
            );
        }

        /// <summary>
        /// Empty, matching MaxUpgradeLevel of 0.
        /// </summary>
        protected override void OnUpgrade()
        {
        }
    }
}
