/*
 * Declares one story keyed "evrevel" and nine epochs joined to it through RegisterStoryEpoch, with
 * Order running from 0 to 8. The character epoch gates EvrevelCharacter, carries
 * RequireAllCardsInPool for EvrevelCardPool, and lists the other eight as its expansion epochs.
 * Each of those eight names three cards through RegisterEpochCards. Each also gets a timeline slot
 * from AutoTimelineSlot, either a named EpochEra or an int cast to EpochEra. Registration here is
 * all by attributes, so a new epoch needs RegisterEpoch, a RegisterStoryEpoch order and a slot,
 * and it must be added to ExpansionEpochTypes to be listed under the character epoch.
 */
using System;
using System.Collections.Generic;
using Godot;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.Timeline;
using MegaCrit.Sts2.Core.Timeline.Epochs;
using EVREVEL.Scripts.Cards;
using EVREVEL.Scripts.Pools;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using STS2RitsuLib.Timeline;
using STS2RitsuLib.Timeline.Scaffolding;

namespace EVREVEL.Scripts.Timeline
{
    /// <summary>
    /// Wires this mod's owned timeline entries into one isolated story.
    /// 这个 story 只挂当前 mod 自己拥有的 citi / epoch，避免把别的 mod 串进来。
    /// </summary>
    [RegisterStory]
    public class EVREVELStory : ModStoryTemplate
    {
        /// <summary>
        /// The epochs below join this story by naming typeof(EVREVELStory) in RegisterStoryEpoch,
        /// not by repeating this key.
        /// </summary>
        protected override string StoryKey => "evrevel";
    }

    /// <summary>
    /// Top-level character gate. Once this epoch is unlocked, the EVREVEL citi becomes visible.
    /// 顶层角色门 epoch。它解锁后，游戏里才会出现这个角色和对应时间线。
    /// </summary>
    [RegisterEpoch]
    [RegisterStoryEpoch(typeof(EVREVELStory), Order = 0)]
    [AutoTimelineSlotBeforeColumn(EpochEra.Overgrowth)]
    [RequireAllCardsInPool(typeof(EvrevelCardPool))]
    public class EVREVELCharacterEpoch : CharacterUnlockEpochTemplate<EvrevelCharacter>
    {
        /// <summary>
        /// Each of the nine epochs here has its own Id string, and these strings do not follow the
        /// class names, so search by the string when tracing an Id.
        /// </summary>
        public override string Id => "EVREVEL_CHARACTER_EPOCH";

        /// <summary>
        /// The idle and locked states use the same image. The images run 001 to 009 in the same
        /// sequence as the Order values.
        /// </summary>
        public override EpochAssetProfile AssetProfile => new(
            StateIdlePath: "res://EVREVEL/ui/timeline/001.png",
            StateLockedPath: "res://EVREVEL/ui/timeline/001.png"
        );

        /// <summary>
        /// These eight types are the eight card epochs below, Order 1 through 8. A new card epoch
        /// left off this list is not listed under the character epoch.
        /// </summary>
        protected override IEnumerable<Type> ExpansionEpochTypes =>
        [
            typeof(EVREVELCardEpoch),
            typeof(EVREVELAct1Epoch),
            typeof(EVREVELAct2Epoch),
            typeof(EVREVELAct3Epoch),
            typeof(EVREVELVictoryEpoch),
            typeof(EVREVELEliteEpoch),
            typeof(EVREVELBossEpoch),
            typeof(EVREVELAscensionOneEpoch)
        ];
    }

    /// <summary>
    /// Starter card unlock epoch. This is the mod's own epoch instance, not a vanilla card epoch.
    /// 初始卡牌解锁 epoch。它是当前 mod 自己的 epoch 实例，不是原版卡牌 epoch。
    /// </summary>
    [RegisterEpoch]
    [RegisterStoryEpoch(typeof(EVREVELStory), Order = 1)]
    [AutoTimelineSlot(EpochEra.Overgrowth)]
    [RegisterEpochCards([typeof(Mlyjgy), typeof(Mlcyby), typeof(Mlhb)])]
    public class EVREVELCardEpoch : PackDeclaredCardUnlockEpochTemplate
    {
        public override string Id => "EVREVEL_CARD_EPOCH";

        /// <summary>
        /// Like every epoch in this file, it points both asset states to one image.
        /// </summary>
        public override EpochAssetProfile AssetProfile => new(
            StateIdlePath: "res://EVREVEL/ui/timeline/002.png",
            StateLockedPath: "res://EVREVEL/ui/timeline/002.png"
        );
    }

    /// <summary>
    /// Act 1 upgrade reward epoch.
    /// 第一幕升级奖励 epoch。
    /// </summary>
    [RegisterEpoch]
    [RegisterStoryEpoch(typeof(EVREVELStory), Order = 2)]
    [AutoTimelineSlot(EpochEra.Act1)]
    [RegisterEpochCards([typeof(Mldcjb), typeof(Mlcj), typeof(Mlmp)])]
    public sealed class EVREVELAct1Epoch : PackDeclaredCardUnlockEpochTemplate
    {
        /// <summary>
        /// The Id reads CHARACTER2 although this is the Act 1 epoch; the Act 2 and Act 3 epochs
        /// continue with 3 and 4.
        /// </summary>
        public override string Id => "EVREVEL_CHARACTER_EVREVEL_CHARACTER2_EPOCH";

        public override EpochAssetProfile AssetProfile => new(
            StateIdlePath: "res://EVREVEL/ui/timeline/003.png",
            StateLockedPath: "res://EVREVEL/ui/timeline/003.png"
        );
    }

    /// <summary>
    /// Act 2 upgrade reward epoch.
    /// 第二幕升级奖励 epoch。
    /// </summary>
    [RegisterEpoch]
    [RegisterStoryEpoch(typeof(EVREVELStory), Order = 3)]
    [AutoTimelineSlot(EpochEra.Act4)]
    [RegisterEpochCards([typeof(ShivThrowCard), typeof(Mljw), typeof(Mljdnz)])]
    public sealed class EVREVELAct2Epoch : PackDeclaredCardUnlockEpochTemplate
    {
        /// <summary>
        /// The Act 1 epoch is slotted with EpochEra.Act1, while this one uses EpochEra.Act4.
        /// </summary>
        public override string Id => "EVREVEL_CHARACTER_EVREVEL_CHARACTER3_EPOCH";

        public override EpochAssetProfile AssetProfile => new(
            StateIdlePath: "res://EVREVEL/ui/timeline/004.png",
            StateLockedPath: "res://EVREVEL/ui/timeline/004.png"
        );
    }

    /// <summary>
    /// Act 3 upgrade reward epoch.
    /// 第三幕升级奖励 epoch。
    /// </summary>
    [RegisterEpoch]
    [RegisterStoryEpoch(typeof(EVREVELStory), Order = 4)]
    [AutoTimelineSlot(EpochEra.TheDepths)]
    [RegisterEpochCards([typeof(Cscslz), typeof(Csqmtl), typeof(Cssysz)])]
    public sealed class EVREVELAct3Epoch : PackDeclaredCardUnlockEpochTemplate
    {
        /// <summary>
        /// Slotted with EpochEra.TheDepths, a named era like the three epochs above.
        /// </summary>
        public override string Id => "EVREVEL_CHARACTER_EVREVEL_CHARACTER4_EPOCH";

        public override EpochAssetProfile AssetProfile => new(
            StateIdlePath: "res://EVREVEL/ui/timeline/005.png",
            StateLockedPath: "res://EVREVEL/ui/timeline/005.png"
        );
    }

    /// <summary>
    /// First victory reward epoch.
    /// 第一次胜利后的奖励 epoch。
    /// </summary>
    [RegisterEpoch]
    [RegisterStoryEpoch(typeof(EVREVELStory), Order = 5)]
    [AutoTimelineSlot((EpochEra)1203)]
    [RegisterEpochCards([typeof(Cscspy), typeof(Mlywbf), typeof(Mlyqzb)])]
    public sealed class EVREVELVictoryEpoch : PackDeclaredCardUnlockEpochTemplate
    {
        /// <summary>
        /// The slot is an int cast to EpochEra. C# accepts any int in such a cast, so the value
        /// need not match a named member; the elite, boss and ascension epochs do the same.
        /// </summary>
        public override string Id => "EVREVEL_VICTORY_EPOCH";

        public override EpochAssetProfile AssetProfile => new(
            StateIdlePath: "res://EVREVEL/ui/timeline/006.png",
            StateLockedPath: "res://EVREVEL/ui/timeline/006.png"
        );
    }

    /// <summary>
    /// First elite reward epoch.
    /// 第一次精英奖励 epoch。
    /// </summary>
    [RegisterEpoch]
    [RegisterStoryEpoch(typeof(EVREVELStory), Order = 6)]
    [AutoTimelineSlot((EpochEra)(-19998))]
    [RegisterEpochCards([typeof(Mlsjtz), typeof(Mlqygr), typeof(Mlhylz)])]
    public sealed class EVREVELEliteEpoch : PackDeclaredCardUnlockEpochTemplate
    {
        /// <summary>
        /// The slot value here is negative, which the enum cast also allows.
        /// </summary>
        public override string Id => "EVREVEL_ELITE_MILESTONE_EPOCH";

        public override EpochAssetProfile AssetProfile => new(
            StateIdlePath: "res://EVREVEL/ui/timeline/007.png",
            StateLockedPath: "res://EVREVEL/ui/timeline/007.png"
        );
    }

    /// <summary>
    /// First boss reward epoch.
    /// 第一次 Boss 奖励 epoch。
    /// </summary>
    [RegisterEpoch]
    [RegisterStoryEpoch(typeof(EVREVELStory), Order = 7)]
    [AutoTimelineSlot((EpochEra)1800)]
    [RegisterEpochCards([typeof(Mljk), typeof(Mlyszd), typeof(Mlyd)])]
    public sealed class EVREVELBossEpoch : PackDeclaredCardUnlockEpochTemplate
    {
        /// <summary>
        /// The Ids of the victory, elite, boss and ascension epochs describe their milestone,
        /// unlike the act epochs.
        /// </summary>
        public override string Id => "EVREVEL_BOSS_MILESTONE_EPOCH";

        public override EpochAssetProfile AssetProfile => new(
            StateIdlePath: "res://EVREVEL/ui/timeline/008.png",
            StateLockedPath: "res://EVREVEL/ui/timeline/008.png"
        );
    }

    /// <summary>
    /// Grants cards once after reaching ascension 1.
    /// 首次达到进阶 1 时解锁额外卡牌。
    /// </summary>
    [RegisterEpoch]
    [RegisterStoryEpoch(typeof(EVREVELStory), Order = 8)]
    [AutoTimelineSlot((EpochEra)2738)]
    [RegisterEpochCards([typeof(Cscsyj), typeof(Cscsmc), typeof(Csjyzg)])]
    public sealed class EVREVELAscensionOneEpoch : PackDeclaredCardUnlockEpochTemplate
    {
        /// <summary>
        /// The last epoch in the story, with Order 8 and image 009.
        /// </summary>
        public override string Id => "EVREVEL_ASCENSION_ONE_EPOCH";

        public override EpochAssetProfile AssetProfile => new(
            StateIdlePath: "res://EVREVEL/ui/timeline/009.png",
            StateLockedPath: "res://EVREVEL/ui/timeline/009.png"
        );
    }
}
