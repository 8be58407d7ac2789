/*
 * Defines a zero-energy, self-targeted curse token that costs 2 mana through the secondary cost
 * system. It stays out of the card library and combat generation, and it cannot be upgraded.
 * Playing it only starts a cast sound, and the enqueue hook runs the owner's "attack" animation.
 * The real effect comes at turn end while the card is still in hand: it starts two overlapping
 * sounds, awaits the "csdebuff" animation, then applies 2 Mlyq to its owner, with the owner as
 * source and this card as cause. The private sound helpers serve both paths, and their sounds are
 * started without being awaited.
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
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EVREVEL.Scripts.Cards
{
    /// <summary>
    /// The RegisterCard attribute places this card in EvrevelCardPool.
    /// </summary>
    [RegisterCard(typeof(EvrevelCardPool))]
    public class Mlcs02 : ModCardTemplate
    {
        /// <summary>
        /// Energy cost stays 0; the price is the secondary mana cost set in the constructor.
        /// </summary>
        private const int energyCost = 0;
        private const CardType type = CardType.Curse;
        private const CardRarity rarity = CardRarity.Token;
        private const TargetType targetType = TargetType.Self;
        private const bool shouldShowInCardLibrary = false;
        /// <summary>
        /// Used twice, as the secondary mana cost and as the MlxhVar value, so changing it moves
        /// both together.
        /// </summary>
        private const int BaseManaReduce = 2;
        /// <summary>
        /// Stack count passed to PowerCmd.Apply&lt;Mlyq&gt; on each turn end spent in hand.
        /// </summary>
        private const int CurseIncrease = 2;

        // 随机播放音效表
        private static readonly string[] RandomSounds = new string[]
        {
            "res://EVREVEL/sounds/yj1.wav", "res://EVREVEL/sounds/yj2.wav", "res://EVREVEL/sounds/yj3.wav",
            "res://EVREVEL/sounds/yj4.wav", "res://EVREVEL/sounds/yj5.wav", "res://EVREVEL/sounds/yj6.wav",
            "res://EVREVEL/sounds/yj7.wav"
        };

        // 禁止升级
        public override int MaxUpgradeLevel => 0;

        // 屏蔽战斗内和动态生成
        public override bool CanBeGeneratedInCombat => false;
        public override bool CanBeGeneratedByModifiers => false;
        
        // 消耗 + 消失 + MyKeywords.Mlcf
        public override IEnumerable<CardKeyword> CanonicalKeywords =>
            new[] { CardKeyword.Exhaust, CardKeyword.Ethereal, MyKeywords.Mlcf };

        // 手牌回合结束效果
        public override bool HasTurnEndInHandEffect => true;

        // 魔力变量(BaseManaReduce)
        protected override IEnumerable<DynamicVar> CanonicalVars => new DynamicVar[]
        {
            new MlxhVar(BaseManaReduce)
        };

        // 资源路径：卡图 + 附魔配套图
        public override CardAssetProfile AssetProfile => new CardAssetProfile(
            "res://EVREVEL/ui/cards/mlcs02.png", null,
            "res://EVREVEL/ui/kakuang/cscfk.png", "res://EVREVEL/ui/kakuang/cscfkhf.png", null, null, null,
            "res://EVREVEL/ui/kakuang/cscfkhf.png", null, null, null, null, null, null, null, null, null, null, null,
            null,
            null, null, null,
            null, null, null,
            CardVisualStyle.Default
        );

        // 构造函数：扣魔力(2)
        public Mlcs02() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
        {
            var cost = this.SecondaryCosts();
            // Keyed by ManaConstants.FullId and set once per instance, so every copy carries the
            // cost of 2 from creation.
            cost.Set(ManaConstants.FullId, BaseManaReduce);
        }

        // 播放指定音效
        private void PlaySound(string soundPath)
        {
            AudioStream soundStream = null;
            // Only .mp3 and .wav paths are loaded; any other extension leaves soundStream null,
            // and nothing plays.
            if (soundPath.EndsWith(".mp3"))
                soundStream = GD.Load<AudioStreamMP3>(soundPath);
            else if (soundPath.EndsWith(".wav"))
                soundStream = GD.Load<AudioStreamWav>(soundPath);

            if (soundStream != null)
            {
                var audioPlayer = new AudioStreamPlayer();
                audioPlayer.Stream = soundStream;
                // The node frees itself after playback, so repeated triggers do not leave finished
                // players in the scene.
                audioPlayer.Finished += () => audioPlayer.QueueFree();
                NCombatRoom.Instance?.AddChildSafely(audioPlayer);
                audioPlayer.Play();
            }
        }

        // 随机播放音效
        private void PlayRandomSound()
        {
            Random random = new Random();
            // Next(7) yields 0 through 6, so any of the seven yj clips can be picked.
            int randomIndex = random.Next(RandomSounds.Length);
            PlaySound(RandomSounds[randomIndex]);
        }

        // 出牌时播放音效
        protected override Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
        {
            PlaySound("res://EVREVEL/sounds/castyx.mp3");
            // Nothing is awaited here, so the returned task is already complete while the sound
            // keeps playing on its own node.
            return Task.CompletedTask;
        }

        // 核心效果重写
        protected override async Task OnTurnEndInHand(PlayerChoiceContext choiceContext)
        {
            // 先播音效，后播动画
            PlaySound("res://EVREVEL/sounds/csdcyx.wav"); 
            // Neither sound call is awaited, so this clip and csdcyx.wav start together and
            // overlap, and the animation below starts at once.
            PlayRandomSound(); // 随机音效
            
            // 魔咒动画
            await CreatureCmd.TriggerAnim(Owner.Creature, "csdebuff", Owner.Character.CastAnimDelay);

            // 赋予诅咒状态（CurseIncrease）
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
            // Uses the same CastAnimDelay as the turn-end "csdebuff" animation.
            await CreatureCmd.TriggerAnim(Owner.Creature, "attack", Owner.Character.CastAnimDelay);
        }
        
        protected override void OnUpgrade()
        {
            // 空实现，配合MaxUpgradeLevel=0
        }
    }
}
