/*
 * Holds an unplayable-reason constant, made by casting the integer 128, for other code to refer to
 * by name.
 */
using Godot;
using HarmonyLib;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.Hooks;
using MegaCrit.Sts2.Core.Runs;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.Cards;

namespace EVREVEL.Scripts;

internal static class MlfcPlayabilityDialogue
{
    internal const UnplayableReason PotionSlotsFullReason = (UnplayableReason)128;
}
