/*
 * Tags a card with the Cspy keyword and makes sure it carries a CspyFrameCapability. It then walks
 * the live Godot scene tree and calls NCard's non-public ReloadOverlay on each card node showing
 * that same model, so copies already on screen redraw at once.
 */
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Cards;
using HarmonyLib;
using Godot;
using EVREVEL.Scripts.Keywords;
using STS2RitsuLib.Models.Capabilities;

namespace EVREVEL.Scripts;

public static class CspyKeywordHelper
{
    public static void Apply(CardModel card)
    {
        card.AddKeyword(MyKeywords.Cspy);
        EnsureFrameCapability(card);
        RefreshVisibleCardNodes(card);
    }

    public static void EnsureFrameCapability(CardModel card)
    {
        card.GetOrCreateCapability<CspyFrameCapability>();
    }

    private static void RefreshVisibleCardNodes(CardModel card)
    {
        // If ReloadOverlay was not found by reflection, or there is no scene tree root, nothing is
        // redrawn, but the keyword and capability are still applied.
        if (ReloadOverlayMethod == null || Engine.GetMainLoop() is not SceneTree tree || tree.Root == null)
        {
            return;
        }

        RefreshCardNodes(tree.Root, card);
    }

    private static void RefreshCardNodes(Node node, CardModel card)
    {
        if (node is NCard cardNode && cardNode.Model == card)
        {
            ReloadOverlayMethod!.Invoke(cardNode, null);
        }

        foreach (Node child in node.GetChildren())
        {
            RefreshCardNodes(child, card);
        }
    }

    private static readonly System.Reflection.MethodInfo? ReloadOverlayMethod =
        AccessTools.Method(typeof(NCard), "ReloadOverlay");
}
