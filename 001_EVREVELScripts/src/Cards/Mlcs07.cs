/*
 * Defines a one-energy status card with a secondary mana cost of 10 that is exhaust, ethereal and
 * Mlcf, and whose play only makes a sound. Its weight is at turn end in hand. After a debuff
 * animation and sounds, an owner without the Mlrhj relic gets 1 Frail, 1 Weak and BaseManaReduce
 * unblockable, unpowered damage. Any owner, with or without the relic, then gets 8 Mlyq, and a new
 * Mljy goes into the draw pile. When this card itself is exhausted, AfterCardExhausted lowers the
 * owner's Mlnl1 by up to 3, never by more than the current amount minus 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.ValueProps;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Combat.SecondaryResources;
using static EVREVEL.Scripts.Keywords.MyKeywords;
using EVREVEL.Scripts.DynamicVars;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Cards
{
    [RegisterCard(typeof(EvrevelCardPool))]
    public class Mlcs07 : ModCardTemplate
    {
        /// <summary>
        /// Pool that PlayRandomSound draws from, index 0 to 4.
        /// </summary>
        private static readonly string[] RandomSounds =
        [
            "res://EVREVEL/sounds/gc01.wav",
            "res://EVREVEL/sounds/gc02.wav",
            "res://EVREVEL/sounds/gc03.wav",
            "res://EVREVEL/sounds/gc04.wav",
            "res://EVREVEL/sounds/gc05.wav"
        ];

        /// <summary>
        /// Picks the loader by extension, and any other extension plays nothing; each call creates
        /// its own self-freeing AudioStreamPlayer in the combat room, so calls overlap.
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
                player.Finished += () => player.QueueFree();

                NCombatRoom.Instance?.AddChildSafely(player);
                player.Play();
            }
        }

        private void PlayRandomSound()
        {
            // 播放随机音效
            var random = new System.Random();
            // Next returns 0 to Length-1, so the index is always in range.
            int index = random.Next(RandomSounds.Length);
            PlaySound(RandomSounds[index]);
        }

        private const int energyCost = 1;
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
        /// BaseManaReduce (10) is used three ways: as the secondary mana cost, as the MlxhVar
        /// value, and as the damage dealt at turn end without Mlrhj, so changing it changes all
        /// three. Mlnl1Reduce caps the Mlnl1 removed on exhaust.
        /// </summary>
        private const int BaseManaReduce = 10;
        private const int Mlnl1Reduce = 3;
        private const int CurseIncrease = 8;

        /// <summary>
        /// Hover tips for the Frail and Weak powers that OnTurnEndInHand applies when the relic is
        /// absent.
        /// </summary>
        protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
        [
            HoverTipFactory.FromPower<FrailPower>(),
            HoverTipFactory.FromPower<WeakPower>()
        ];

        /// <summary>
        /// YqxhVar shows CurseIncrease, the same constant OnTurnEndInHand applies.
        /// </summary>
        protected override IEnumerable<DynamicVar> CanonicalVars =>
        [
            new DynamicVar("EVREVEL-MLCS07-MANA-REWARD", 0).WithSharedTooltip("EVREVEL-MLCS07-EXTRA"),
            new MlxhVar(BaseManaReduce),
            new YqxhVar(CurseIncrease)
        ];

        public override CardAssetProfile AssetProfile => new(
            PortraitPath: "res://EVREVEL/ui/cards/mlcs07.png",
            PortraitArtPathCanBeNull: null,
            FramePortraitPath: "res://EVREVEL/ui/kakuang/cscfk.png",
            FramePortraitBgPath: "res://EVREVEL/ui/kakuang/cscfkhf.png",
            FrameEnergyCostPath: null,
            FrameEnergyCostAffordablePathCanBeNull: null,
            FrameStarCostPathCanBeNull: null,
            TextBannerPathCanBeNull: "res://EVREVEL/ui/kakuang/cscfkhf.png");

        public Mlcs07()
            : base(
                energyCost,
                type,
                rarity,
                targetType,
                shouldShowInCardLibrary)
        {
            // Sets the 10 mana secondary cost on top of the 1 energy passed to the base.
            this.SecondaryCosts().Set(ManaConstants.FullId, BaseManaReduce);
        }

        /// <summary>
        /// 检查玩家是否有广播姬的红花油遗物
        /// </summary>
        private bool HasMlrhjRelic()
        {
            // A type test over the owner's relics that is true as soon as any Mlrhj is found.
            return Owner.Relics.Any(r => r is EVREVEL.Scripts.Relics.Mlrhj);
        }

        /// <summary>
        /// Called for each exhausted card, so the card == this check limits it to this card's own
        /// exhaust. causedByEthereal is not read, so an ethereal exhaust counts the same as any
        /// other.
        /// </summary>
        public override async Task AfterCardExhausted(PlayerChoiceContext choiceContext, CardModel card, bool causedByEthereal)
        {
            // 如果是自己被消耗了
            if (card == this)
            {
                // 计算减益（不超过当前「嗯宁1」）
                int currentMlnl1 = Owner.Creature.GetPowerAmount<Mlnl1>();
                // Clamps the cut to at most 3 and at most one below the current amount. For
                // example, 5 Mlnl1 gives min(3,4)=3, 2 gives 1, and 1 or 0 give max(0, ≤0)=0, so
                // this never takes Mlnl1 below 1.
                int mlnl1Reduce = Math.Max(0, Math.Min(Mlnl1Reduce, currentMlnl1 - 1));
                
                if (mlnl1Reduce > 0)
                {
                    // The cut is made by passing a negative amount to Apply, and the call is
                    // skipped entirely when the clamp gives 0.
                    await PowerCmd.Apply<Mlnl1>(
                        choiceContext,
                        Owner.Creature,
                        -mlnl1Reduce,
                        Owner.Creature,
                        this
                    );
                }
            }
        }

        protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
        {
            // Play only makes a sound; the costs and penalties sit in the turn-end and exhaust
            // hooks.
            PlaySound("res://EVREVEL/sounds/castyx.mp3");
        }

        protected override async Task OnTurnEndInHand(PlayerChoiceContext choiceContext)
        {
            // 播放动画
            await CreatureCmd.TriggerAnim(
                Owner.Creature,
                "csdebuff",
                Owner.Character.CastAnimDelay
            );
            // These sounds start only after the awaited animation call returns, and they are not
            // awaited, so they overlap each other and the steps below.
            PlaySound("res://EVREVEL/sounds/cs0708.wav"); // 播放 cs0708.wav 音效
            PlaySound("res://EVREVEL/sounds/csdcyx.wav"); // 播放 csdcyx.wav 音效
            PlayRandomSound(); // 播放随机音效

            // 检查是否持有广播姬的红花油遗物
            bool hasRelic = HasMlrhjRelic();

            // The relic removes only the Frail, Weak and damage; the Mlyq gain and the Mljy card
            // happen either way.
            if (!hasRelic)
            {
                await PowerCmd.Apply<FrailPower>(
                    choiceContext,
                    Owner.Creature,
                    1,
                    Owner.Creature,
                    this
                );

                // Weak follows Frail at 1 stack each, with the owner as both target and source.
                // The damage call that follows uses BaseManaReduce as its amount with the
                // Unblockable and Unpowered flags.
                await PowerCmd.Apply<WeakPower>(
                    choiceContext,
                    Owner.Creature,
                    1,
                    Owner.Creature,
                    this
                );
                
                // 失去 10 点生命
                await CreatureCmd.Damage(
                    choiceContext,
                    Owner.Creature,
                    BaseManaReduce,
                    ValueProp.Unblockable | ValueProp.Unpowered,
                    Owner.Creature,
                    this,
                    null
                );
            }
            
            // 获得 8 层「你的曼玗」
            await PowerCmd.Apply<Mlyq>(
                choiceContext,
                Owner.Creature,
                CurseIncrease,
                Owner.Creature,
                this
            );

            // 生成「失尛」卡牌
            if (CombatState == null) return;
            
            // Reached only when a combat state exists; otherwise the method returns after the Mlyq
            // gain and the closing sound is skipped too.
            var card = CombatState.CreateCard<Mljy>(Owner);
            // Inserted at a random position in the draw pile.
            await CardPileCmd.Add(card, PileType.Draw, CardPilePosition.Random);
            
            // Played last, after the new card has been added.
            PlaySound("res://EVREVEL/sounds/psjs.wav");
        }

        /// <summary>
        /// Empty, matching MaxUpgradeLevel of 0.
        /// </summary>
        protected override void OnUpgrade()
        {
        }
    }
}
