/*
 * Mod entry point called by the game's mod loader. Init applies this assembly's Harmony patches
 * once, registers the mod with the helper framework and defines the mana secondary resource,
 * publishing its id through ManaConstants.FullId. It then registers elite settings, two owned
 * reward types, hand-outline rules, a mana display on the energy counter, a mana cost badge on
 * cards and an epoch unlock. The card cost UI and later mana gains read ManaConstants.FullId, so
 * the resource is registered before them.
 */
using System.Reflection;
using Godot;
using HarmonyLib;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Logging;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Characters;
using MegaCrit.Sts2.Core.Modding;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Cards;
using MegaCrit.Sts2.Core.Rewards;
using EVREVEL.Scripts.Cards;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.UI;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Rewards;
using EVREVEL.Scripts.Relics;
using EVREVEL.Scripts.Settings;
using EVREVEL.Scripts.Timeline;
using STS2RitsuLib;
using STS2RitsuLib.Combat.Rewards;
using STS2RitsuLib.Combat.SecondaryResources;
using STS2RitsuLib.Interop;
using STS2RitsuLib.Models.Capabilities;
using STS2RitsuLib.Scaffolding.Cards.HandOutline;
using STS2RitsuLib.Unlocks;
using STS2RitsuLib.Scaffolding.Godot.NodeAttachments;

namespace EVREVEL.Scripts;

[ModInitializer(nameof(Init))]
public class Entry
{
    public const string ModId = "EVREVEL";

    public static readonly Logger Logger = RitsuLibFramework.CreateLogger(ModId);

    /// <summary>
    /// Set after PatchAll, so a repeated Init call does not apply every patch a second time.
    /// </summary>
    private static bool _harmonyPatched;

    /// <summary>
    /// Assigned in Init from the reward registry; it keeps its default value until Init has run.
    /// </summary>
    public static RewardType MushroomRewardType { get; private set; }

    public static RewardType MljlkcdRewardType { get; private set; }

    [Obsolete]
    public static void Init()
    {
        var assembly = Assembly.GetExecutingAssembly();

        // =====================================================================
        // PHASE 1: Harmony
        // =====================================================================
        if (!_harmonyPatched)
        {
            var harmony = new Harmony($"{ModId}.Harmony");
            harmony.PatchAll(assembly);
            _harmonyPatched = true;
        }

        // =====================================================================
        // PHASE 2: Framework & Dependencies
        // =====================================================================
        RitsuLibFramework.EnsureGodotScriptsRegistered(assembly, Logger);
        ModTypeDiscoveryHub.RegisterModAssembly(ModId, assembly);
        RitsuLibFramework.RegisterModelCapability<CspyFrameCapability>("CSPY_FRAME");

        var resources = RitsuLibFramework.GetSecondaryResourceRegistry(ModId);
        // Mana uses the KeepWithinMax turn-start policy and the PersistForRun persistence policy,
        // and both icon slots point at the same texture.
        var manaDefinition = resources.Register(ManaConstants.LocalId, new SecondaryResourceDefinition(
            0,
            null,
            0,
            999999999,
            SecondaryResourceTurnStartPolicy.KeepWithinMax,
            SecondaryResourcePersistencePolicy.PersistForRun,
            null,
            null,
            null,
            "res://EVREVEL/ui/powers/mlml2.png",
            "res://EVREVEL/ui/powers/mlml2.png"));
        // Replaces the precomputed default id with the one the registry actually assigned, which
        // the card cost UI and GainMana use.
        ManaConstants.FullId = manaDefinition.Id;
        resources.AlwaysShowInCombatUi(ManaConstants.LocalId, order: -1000);

        EliteSettingsService.Register();
        Logger.Info("[EliteSettings] Registered elite settings");
            
        // Reward system
        var rewards = ModRewardRegistry.For(ModId);

        // Both deserializers rebuild the reward for the loading player, but the Mljlkcd one
        // ignores the saved json and always builds a fresh reward.
        var mushroomReward = rewards.RegisterOwned("MUSHROOM_REWARD", (save, player, json) =>
                MushroomReward.FromJson(player, json));
        MushroomRewardType = mushroomReward.RewardType;

        var mljlkcdReward = rewards.RegisterOwned("MLJLKCD_REWARD",
            (save, player, json) => new MljlkcdReward(player));
        MljlkcdRewardType = mljlkcdReward.RewardType;

        // =====================================================================
        // PHASE 3: Scaffolding registrations
        // =====================================================================
        ModCardHandOutlineRegistry.Register<EVREVEL.Scripts.Cards.Mlsj>(ModCardHandOutlineRules.Fixed(
            card => card.CombatState?.HittableEnemies.Any(e => e.Block <= 0) == true,
            new Color("#ff0000"),
            recomputeEveryFrame: false));
        // Mlsj gets a red outline while any hittable enemy has no block, and Mlsmgt a green one at
        // or below 30% health; neither rule recomputes every frame.
        ModCardHandOutlineRegistry.Register<EVREVEL.Scripts.Cards.Mlsmgt>(ModCardHandOutlineRules.Fixed(
            card =>
            {
                var owner = card.Owner?.Creature;
                // The decimal cast avoids integer division, which would give 0 for any hp below
                // max. For example, 24/80 = 0.3 passes the check, while 25/80 = 0.3125 does not.
                return owner != null && owner.CurrentHp / (decimal)owner.MaxHp <= 0.3m;
            },
            new Color("#00ff00"),
            recomputeEveryFrame: false));

        // Attaches the mana display scene under NEnergyCounter once it is ready, 80 by 50 px in;
        // ReuseExisting keeps a second attach from creating another ManaWheel.
        ModNodeAttachmentRegistry.For(ModId).RegisterReadyChildFromScene<NEnergyCounter, Control>(
            "mana_wheel",
            "res://EVREVEL/scenes/mana_display.tscn",
            (parent, display) =>
            {
                display.Position = new Vector2(80, 50);

                if (display.GetNode<Label>("ManaLabel") is { } label)
                {
                    // The handler is added as a child of the display, tying its lifetime to that
                    // node, and is then bound to the label it updates.
                    var handler = new ManaDisplayHandler();
                    display.AddChild(handler);
                    handler.Initialize(label);
                }
            },
            new NodeAttachmentOptions
            {
                Name = "ManaWheel",
                DuplicatePolicy = NodeAttachmentDuplicatePolicy.ReuseExisting
            });

        resources.RegisterCardUi<NSecondaryResourceCardCostUi>(
            "mana_card_cost",
            parent =>
            {
                // The unique-name lookup %EnergyIcon finds the card's energy icon. The mana badge
                // sits 48 px to its right, which is one icon width given IconSize 48.
                var energyIcon = parent.GetNode<TextureRect>("%EnergyIcon");

                var ui = NSecondaryResourceCardCostUi.Create(
                    ManaConstants.FullId,
                    new SecondaryResourceCardCostUiStyle
                    {
                        IconSize = new Vector2(48, 48),
                        FontSize = 24
                    }
                );
                ui.Position = energyIcon.Position + new Vector2(48, 0);

                return ui;
            },
            ctx => ctx.Node.Refresh(ctx));

        // Finishing a run as Ironclad unlocks EVREVELCharacterEpoch.
        ModUnlockRegistry.For(ModId).UnlockEpochAfterRunAs<Ironclad, EVREVELCharacterEpoch>();
    }
}
