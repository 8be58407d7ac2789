/*
 * A zero-cost Ancient skill that targets its owner. It is hidden from the card library, carries
 * Exhaust, Ethereal and Yqtx, and cannot be upgraded. When queued it plays the owner's "yqact"
 * animation and then a sound. When played it removes all of the owner's block, applies one
 * Mlmllbnl to the owner, and spawns a purple gas effect at the owner's creature node. Its hover
 * tip describes Mlmllbnl.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Godot;
using MegaCrit.Sts2.Core.Assets;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using MegaCrit.Sts2.Core.Models;
using EVREVEL.Scripts.Keywords;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mlmllb : ModCardTemplate
{
    private const int energyCost = 0;
    private const CardType type = CardType.Skill;
    private const CardRarity rarity = CardRarity.Ancient;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = false;

    public override int MaxUpgradeLevel => 0;

    public override IEnumerable<CardKeyword> CanonicalKeywords =>
        [CardKeyword.Exhaust, CardKeyword.Ethereal, MyKeywords.Yqtx];

    protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
    [
        HoverTipFactory.FromPower<Mlmllbnl>()
    ];
    public override CardAssetProfile AssetProfile => new CardAssetProfile(
        PortraitPath: "res://EVREVEL/ui/cards/mlmllb.png",
        FramePath: GetFramePathByType()
    );

    private string GetFramePathByType()
    {
        return type switch
        {
            CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
            CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
            CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
            _ => null
        };
    }

    public Mlmllb()
        : base(
            energyCost,
            type,
            rarity,
            targetType,
            shouldShowInCardLibrary)
    {
    }

    /// <summary>
    /// Creates a one-off audio player for each cast. If the sound file fails to load, the cast goes
    /// ahead silently.
    /// </summary>
    private void PlayCastSound()
    {
        var stream = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mlmfrh.mp3");
        if (stream == null) return;

        var player = new AudioStreamPlayer { Stream = stream };
        // The player frees itself once the sound ends, so repeated casts do not pile up audio
        // nodes.
        player.Finished += () => player.QueueFree();
        NCombatRoom.Instance?.AddChildSafely(player);
        player.Play();
    }

    public override async Task OnEnqueuePlayVfx(Creature? target)
    {
        await CreatureCmd.TriggerAnim(
            Owner.Creature,
            "yqact",
            Owner.Character.CastAnimDelay);
        // The sound starts only after the awaited animation trigger returns.
        PlayCastSound();
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        var block = Owner.Creature.Block;
        // The entire current block is removed. The command is skipped when block is already zero.
        if (block > 0)
        {
            await CreatureCmd.LoseBlock(choiceContext, Owner.Creature, block);
        }

        // Applies one stack, with the owner as both the target and the applier and this card as
        // the source.
        await PowerCmd.Apply<Mlmllbnl>(
            choiceContext,
            Owner.Creature,
            1m,
            Owner.Creature,
            this);

        var creatureNode = NCombatRoom.Instance?.GetCreatureNode(Owner.Creature);
        // The effect is spawned only when a combat room and a node for the owner exist. Otherwise
        // the play still applies the block loss and the power.
        if (creatureNode != null)
        {
            var gasVfx = NGaseousImpactVfx.Create(creatureNode.VfxSpawnPosition, new Color("aa66ff"));
            NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(gasVfx!);
            gasVfx = null;
        }
    }
}
