/*
 * A curse token whose play turns the owner's Mlyq stacks into a volley of hits on enemies. While
 * it sits in the owner's hand, ShouldPlay stops most manual plays of the owner's other cards.
 * OnPlay first drops one Mlcsyq1 from the deck. It then removes Mlyq stacks, spends up to 2 mana
 * per hit and grants Mlnl1. Next it deals the hits, where the first hits covered by mana do 3
 * damage and the rest do 1. Last, it applies Mlmd to every hittable enemy. Owning the Mlsmlnj
 * relic lifts the 10-stack cap, doubles the hits and damage, adds Strength and Vigor, and strikes
 * every enemy on each hit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Godot;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.MonsterMoves.Intents;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Localization.Keywords;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Cards;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.Nodes.Audio;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Rooms;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Relics;
using STS2RitsuLib.Cards.DynamicTooltips;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Combat.SecondaryResources;
using STS2RitsuLib.Content.ManaDisplay;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mlcsyq1 : ModCardTemplate
{
    private const int energyCost = 1;
    private const CardType type = CardType.Curse;
    private const CardRarity rarity = CardRarity.Token;
    private const TargetType targetType = TargetType.RandomEnemy;
    private const bool shouldShowInCardLibrary = false;

    private const int FixedDamage = 3;
    private const int LowDamage = 1;
    private const int MaxCurseCost = 10;
    private const int MlmdAmount = 5;

    public override int MaxUpgradeLevel => 0;
    public override bool CanBeGeneratedInCombat => false;
    public override bool CanBeGeneratedByModifiers => false;
    protected override bool ShouldGlowRedInternal => true;
    public override bool HasTurnEndInHandEffect => false;

    public override bool ShouldPlay(CardModel card, AutoPlayType autoPlayType)
    {
        // A true return allows the play. The card blocks a play only when it is in its owner's
        // hand, the other card belongs to the same owner, the other card is none of the four
        // listed types, and nobody auto-plays it.
        if (card.Owner != Owner) return true;
        var pile = Pile;
        if (pile == null || pile.Type != PileType.Hand) return true;
        if (card is Mlcsyq1) return true;
        if (card is Enthralled) return true;
        if (card is ExhaustCurseCard) return true;
        if (card is Mlfc) return true;
        if (autoPlayType != AutoPlayType.None) return true;
        return false;
    }

    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new DynamicVar("EVREVEL-MLCSYQ1-MANA-REWARD", 0m)
            .WithSharedTooltip("EVREVEL-MLCSYQ1-EXTRA", "static_hover_tips"),
        ModCardVars.Computed("HitCount", 0m,
            static (card, _) =>
            {
                // Tooltip preview of the hit count; it must mirror the hitCount formula in
                // OnPlay or the shown number drifts from the real hits.
                var owner = card?.Owner;
                // With no owner or creature the preview shows 0, the same as OnPlay, which also
                // does nothing then.
                var creature = owner?.Creature;
                if (creature == null) return 0m;
                var mlyqAmount =
                    creature.GetPowerAmount<Mlyq>();
                if (mlyqAmount <= 0) return 0m;
                var hasMlsmlnj = owner!.GetRelic<Mlsmlnj>() != null;
                var consumedMlyq =
                    hasMlsmlnj
                        ? mlyqAmount
                        : Math.Min(mlyqAmount, MaxCurseCost);
                // For example, 14 Mlyq gives 10 without the relic and 28 with it.
                return hasMlsmlnj ? consumedMlyq * 2 : consumedMlyq;
            })
    ];
    public override IEnumerable<CardKeyword> CanonicalKeywords => [CardKeyword.Exhaust, CardKeyword.Ethereal];

    public override CardAssetProfile AssetProfile => new(
        "res://EVREVEL/ui/cards/mlcsyq1.png",
        portraitBackPath: null,
        framePath: "res://EVREVEL/ui/kakuang/cscfk.png",
        frameMaterialPath: "res://EVREVEL/ui/kakuang/cscfkhf.png",
        bannerPath: "res://EVREVEL/ui/kakuang/cscfkhf.png"
    );

    public Mlcsyq1() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
    {
    }

    /// <summary>
    /// Only .mp3 and .wav paths load. Any other extension plays nothing. The player frees itself
    /// when it finishes, so each call makes a short-lived node in the combat room.
    /// </summary>
    private void PlaySound(string soundPath)
    {
        AudioStream? stream = null;
        if (soundPath.EndsWith(".mp3"))
        {
            stream = GD.Load<AudioStreamMP3>(soundPath);
        }
        else if (soundPath.EndsWith(".wav"))
        {
            stream = GD.Load<AudioStreamWav>(soundPath);
        }

        if (stream != null)
        {
            var player = new AudioStreamPlayer();
            player.Stream = stream;
            player.Finished += () => player.QueueFree();
            NCombatRoom.Instance?.AddChildSafely(player);
            player.Play();
        }
    }

    private static readonly string[] StartSounds =
    [
        "res://EVREVEL/sounds/gc01.wav",
        "res://EVREVEL/sounds/gc02.wav",
        "res://EVREVEL/sounds/gc03.wav",
        "res://EVREVEL/sounds/gc04.wav",
        "res://EVREVEL/sounds/gc05.wav"
    ];

    private void PlayRandomStartSound()
    {
        // Uses the run's Shuffle stream rather than a fresh Random, so the sound choice follows
        // the run's seeded state.
        var rng = Owner.RunState.Rng.Shuffle;
        var index = rng.NextInt(0, StartSounds.Length);
        PlaySound(StartSounds[index]);
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // 从牌组中移除一张本卡
        if (Owner != null)
        {
            var deckCards = PileTypeExtensions.GetPile(PileType.Deck, Owner).Cards;
            // The match is on the exact type, so subclasses are never picked. Only the first copy
            // found is removed, and the removal happens even if the rest of the play stops early.
            var deckCopy = deckCards.FirstOrDefault(c => c.GetType() == typeof(Mlcsyq1));
            if (deckCopy != null)
            {
                await CardPileCmd.RemoveFromDeck(deckCopy, true);
            }
        }

        if (Owner?.Creature == null) return;

        var hasMlsmlnj = Owner.GetRelic<Mlsmlnj>() != null;
        var mlyqAmount = Owner.Creature.GetPowerAmount<Mlyq>();
        // Mana is read before any stacks change, and this value caps the spend below.
        var currentMana = SecondaryResourceCmd.Get(Owner, ManaConstants.FullId);
        var consumedMlyq =
            hasMlsmlnj
                ? mlyqAmount
                : Math.Min(mlyqAmount, MaxCurseCost);

        // With no Mlyq the card exhausts having done nothing else: no mana spent, no Mlnl1, no
        // Mlmd.
        if (consumedMlyq <= 0) return;

        // 先施加 -N,再消耗能量
        var hitCount = hasMlsmlnj ? consumedMlyq * 2 : consumedMlyq;
        // Only consumedMlyq stacks are removed even with the relic, though the hit count is doubled.
        await PowerCmd.Apply<Mlyq>(
            choiceContext,
            Owner.Creature,
            -consumedMlyq,
            Owner.Creature,
            this);

        // For example, 10 hits want 20 mana. With 7 mana, 7 is spent.
        var manaWanted = hitCount * 2;
        var manaSpent = Math.Min(manaWanted, currentMana);
        if (manaSpent > 0)
        {
            await SecondaryResourceCmd.Spend(
                Owner,
                ManaConstants.FullId,
                manaSpent);
        }

        // Mlnl1 is applied before any hit, so it lands even when there are no enemies to hit.
        await PowerCmd.Apply<Mlnl1>(
            choiceContext,
            Owner.Creature,
            hasMlsmlnj ? 4m : 2m,
            Owner.Creature,
            this);

        // 计算所有可命中的敌人
        if (CombatState == null) return;
        var allEnemies = CombatState.HittableEnemies.ToList();
        // Returning here also skips the sounds and the Mlmd step.
        if (allEnemies.Count == 0) return;

        // Targets come from the CombatTargets stream, apart from the Shuffle stream used for the
        // sound.
        var rng = Owner.RunState.Rng.CombatTargets;

        // 力量与活力只在持有遗物时生效
        int strAmt = 0, vigAmt = 0;
        if (hasMlsmlnj)
        {
            // Read once before the loop, so changes during the hits don't alter later damage.
            strAmt = Owner.Creature.GetPowerAmount<StrengthPower>();
            vigAmt = Owner.Creature.GetPowerAmount<VigorPower>();
        }

        PlayRandomStartSound();

        for (int i = 0; i < hitCount; i++)
        {
            // The list is rebuilt each hit so dead enemies are not picked again. When none are
            // left, the remaining hits are dropped.
            allEnemies = CombatState?.HittableEnemies.ToList() ?? new List<Creature>();
            if (allEnemies.Count == 0) break;
            var targetEnemy = rng.NextItem(allEnemies);
            // With the relic, a random pick is still drawn, which advances the rng, but every
            // hittable enemy is struck.
            var targets = !hasMlsmlnj
                ? (targetEnemy == null ? new List<Creature>() : new List<Creature> { targetEnemy })
                : allEnemies;

            if (targets == null || targets.Count == 0) continue;

            // Hit i counts as paid when the mana spent covers 2 per hit through it. With 7 spent,
            // hits 0–2 are paid and hit 3 onward is not.
            var isPaidHit = manaSpent >= (i + 1) * 2;
            var hitDamage = isPaidHit ? FixedDamage : LowDamage;
            // For example, with the relic, a paid hit with Strength 2 and Vigor 3 deals 3*2+2+3 =
            // 11. Without the relic it deals a flat 3 or 1.
            var perhit = hasMlsmlnj ? hitDamage * 2 + strAmt + vigAmt : hitDamage;

            foreach (var target in targets)
            {
                if (target == null) continue;

                var enemyNode = NCombatRoom.Instance?.GetCreatureNode(target);
                if (enemyNode != null)
                {
                    var vfx = NGaseousImpactVfx.Create(enemyNode.VfxSpawnPosition, Colors.White);
                    NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(vfx);
                }

                PlaySound(@"res://EVREVEL/sounds/psgcs.wav");

                // Each target's animation and damage are awaited together before the next, so hits
                // resolve one at a time.
                await Task.WhenAll([
                        CreatureCmd.TriggerAnim(Owner.Creature, "gaochao", Owner.Character.CastAnimDelay),
                        CreatureCmd.Damage(choiceContext, target, perhit, ValueProp.Unblockable | ValueProp.Unpowered, Owner.Creature, this, null)
                ]);
            }
        }

        // With the relic this reuses MaxCurseCost, so 10 Mlmd is applied, otherwise 5.
        var mlmdAmount = hasMlsmlnj ? MaxCurseCost : MlmdAmount;
        // 对每个敌人施加
        var allEnemies2 = CombatState.HittableEnemies.ToList();
        // This enemy list is taken after the hits, so enemies killed by them get no Mlmd.
        foreach (var target in allEnemies2)
        {
            await PowerCmd.Apply<Mlmd>(
                choiceContext,
                target,
                mlmdAmount,
                Owner.Creature,
                this);
        }

        PlaySound(@"res://EVREVEL/sounds/psjs.wav");
    }

    protected override void OnUpgrade()
    {
    }
}
