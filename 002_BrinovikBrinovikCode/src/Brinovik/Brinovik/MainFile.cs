/*
 * Mod entry point. The loader runs Initialize, which registers the config and then applies this
 * assembly's Harmony patches.
 */
using BaseLib.Config;
using Godot;
using HarmonyLib;
using MegaCrit.Sts2.Core.Logging;
using MegaCrit.Sts2.Core.Modding;
using Brinovik.BrinovikCode.Config;

namespace Brinovik.Brinovik;

[ModInitializer(nameof(Initialize))]
public static class MainFile
{
    public const string ModId = "Brinovik";

    public static void Initialize()
    {
        ModConfigRegistry.Register(ModId, new BrinovikConfig());
        
        var harmony = new Harmony(ModId);
        // Applies every [HarmonyPatch] class here, including the heal and death hooks.
        harmony.PatchAll();
    }

    public static Logger Logger { get; } = new(ModId);
}
