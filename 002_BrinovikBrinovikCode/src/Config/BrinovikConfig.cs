using Brinovik.Brinovik;
using BaseLib.Abstracts;
using BaseLib.Config;
using Godot;
using HarmonyLib;
using MegaCrit.Sts2.Core.Nodes.Screens.MainMenu;

namespace Brinovik.BrinovikCode.Config;

public class BrinovikConfig: SimpleModConfig
{
    /// <summary>
    /// Off by default.
    /// </summary>
    public bool ShowScreen { get; set; } = false;
}
