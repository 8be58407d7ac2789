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

    /// <summary>
    /// 卡图路径：Godot 工程里的 assets/img/portrait/cards/&lt;文件名&gt;。
    /// </summary>
    public static string GetCardPortraitPath(string imageName) => $"res://assets/img/portrait/cards/{imageName}";
}
