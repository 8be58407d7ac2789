namespace EVREVEL.Scripts;

/// <summary>
/// Frame paths shared by the card files (the other frames are written out where they are used).
/// </summary>
public static class AssetPaths
{
    public const string Frame_Power = "res://EVREVEL/ui/kakuang/power.png";
}
